/*
 * Asks for the state of one user code by sending 'A' followed by the user id as two digits. The
 * letter at index 6 of an eight-byte reply is mapped to NotDefined, Disabled or Enabled.
 */
using System.Collections.Generic;
using System.Text;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30Tasks
{
    public class GetUserCodeStateTask : CombiBTask<ResultValueUserCodeState>
    {
        private readonly int _userId;

        public GetUserCodeStateTask(int userId)
        {
            _userId = userId;
            TaskState = TaskState.NotReceived;
        }

        public override List<byte> GetCompleteFrameWithoutCrc()
        {
            var frame = new List<byte> {Encoding.ASCII.GetBytes("A")[0]};
            // "D2" pads to at least two digits, so id 7 sends "A07". An id of 100 or more sends
            // three or more digits, making the frame longer.
            frame.AddRange(Encoding.ASCII.GetBytes(_userId.ToString("D2")));
            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            TaskState = TaskState.Received;
            // Only the length is checked before index 6 is read, so a short reply cannot throw.
            if (frame.Count == 8)
            {
                TaskResult = Result.Ok;
                if (frame[6] == Encoding.ASCII.GetBytes("I")[0])
                {
                    ResultValue = ResultValueUserCodeState.NotDefined;
                }
                else if (frame[6] == Encoding.ASCII.GetBytes("J")[0])
                {
                    ResultValue = ResultValueUserCodeState.Disabled;
                }
                else if (frame[6] == Encoding.ASCII.GetBytes("K")[0])
                {
                    ResultValue = ResultValueUserCodeState.Enabled;
                }
                else
                {
                    // Any letter other than 'I', 'J' or 'K' marks Error, and ResultValue keeps its
                    // default.
                    TaskResult = Result.Error;
                }
            }
            else
            {
                TaskResult = Result.Error;
            }
        }
    }
}
