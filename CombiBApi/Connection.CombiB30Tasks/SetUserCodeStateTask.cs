/*
 * Sends 'A' followed by the user id as two digits, which is the same frame GetUserCodeStateTask
 * sends. An eight-byte reply with 'A' or 'B' at index 6 is Ok.
 */
using System.Collections.Generic;
using System.Text;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30Tasks
{
    public class SetUserCodeStateTask : CombiBTask<bool>
    {
        private readonly int _userId;

        public SetUserCodeStateTask(int userId)
        {
            _userId = userId;
            TaskState = TaskState.NotReceived;
        }

        public override List<byte> GetCompleteFrameWithoutCrc()
        {
            var frame = new List<byte> {Encoding.ASCII.GetBytes("A")[0]};
            // "D2" pads to at least two digits, so id 7 becomes "07". Larger ids lengthen the
            // frame.
            frame.AddRange(Encoding.ASCII.GetBytes(_userId.ToString("D2")));
            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            TaskState = TaskState.Received;
            // Both accepted letters require exactly 8 bytes, so a short reply cannot throw.
            if ((frame.Count == 8 && frame[6] == Encoding.ASCII.GetBytes("A")[0]) ||
                (frame.Count == 8 && frame[6] == Encoding.ASCII.GetBytes("B")[0]))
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
