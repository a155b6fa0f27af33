/*
 * Prism aggregator event that publishes status text and a progress percentage to subscribers.
 */
using Microsoft.Practices.Prism.Events;

namespace Common.EventAggregator
{
    public class StatusProgressChanged : CompositePresentationEvent<StatusProgressEventArg>
    {
    }
}
