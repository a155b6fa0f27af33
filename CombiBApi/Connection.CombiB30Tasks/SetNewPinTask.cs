/*
 * Sends 'A' followed by the new PIN as zero-padded decimal digits. An eight-byte reply with 'A' or
 * 'C' at index 6 counts as success.
 */
using System.Collections.Generic;
using System.Text;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30Tasks
{
    public class SetNewPinTask : CombiBTask<bool>
    {
        private readonly int _pin;

        public SetNewPinTask(int pin)
        {
            _pin = pin;
            TaskState = TaskState.NotReceived;
        }

        public override List<byte> GetCompleteFrameWithoutCrc()
        {
            var frame = new List<byte> {Encoding.ASCII.GetBytes("A")[0]};
            // "D8" pads the PIN to eight digits, so 1234 sends "A00001234". A PIN above 99999999
            // produces more digits, and a negative PIN adds a '-'.
            frame.AddRange(Encoding.ASCII.GetBytes(_pin.ToString("D8")));
            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            TaskState = TaskState.Received;
            if ((frame.Count == 8 && frame[6] == Encoding.ASCII.GetBytes("A")[0]) ||
                (frame.Count == 8 && frame[6] == Encoding.ASCII.GetBytes("C")[0]))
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
