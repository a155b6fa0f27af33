/*
 * Writes the time delay and confirmation window as 'A' followed by two fields of at least two
 * digits each. Only an eight-byte reply with 'A' at index 6 is Ok.
 */
using System.Collections.Generic;
using System.Text;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30Tasks
{
    public class SetTimeDelayAndConfirmationWindowTask : CombiBTask<bool>
    {
        private readonly int _timeDelay;
        private readonly int _confirmationWindow;

        public SetTimeDelayAndConfirmationWindowTask(int timeDelay, int confirmationWindow)
        {
            _timeDelay = timeDelay;
            _confirmationWindow = confirmationWindow;
            TaskState = TaskState.NotReceived;
        }

        public override List<byte> GetCompleteFrameWithoutCrc()
        {
            // Values 5 and 30 send "A0530", the same field layout
            // GetTimeDelayAndConfirmationWindow parses. A value of 100 or more widens its field
            // and shifts every following digit.
            var frame = new List<byte> {Encoding.ASCII.GetBytes("A")[0]};
            frame.AddRange(Encoding.ASCII.GetBytes(_timeDelay.ToString("D2")));
            frame.AddRange(Encoding.ASCII.GetBytes(_confirmationWindow.ToString("D2")));
            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            TaskState = TaskState.Received;
            // The length is tested first, so reading index 6 of a shorter reply cannot throw.
            if (frame.Count == 8 && frame[6] == Encoding.ASCII.GetBytes("A")[0])
            {
                TaskResult = Result.Ok;
            }
            else
            {
                TaskResult = Result.Error;
            }
        }
    }
}
