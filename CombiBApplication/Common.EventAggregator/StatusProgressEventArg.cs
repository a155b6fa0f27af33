/*
 * Payload pairing status text with an integer percentage; the percentage is not range-checked.
 */
namespace Common.EventAggregator
{
    public class StatusProgressEventArg
    {
        public string StatusMessage { get; set; }

        public int StatusInPercent { get; set; }
    }
}
