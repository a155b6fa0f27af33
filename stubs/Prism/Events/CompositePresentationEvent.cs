// Stand-in for Prism 4's CompositePresentationEvent<TPayload> (Prism 4 is served by no package registry).
// The program only derives its events from it; none is published or subscribed.
namespace Microsoft.Practices.Prism.Events
{
    public class CompositePresentationEvent<TPayload>
    {
    }
}
