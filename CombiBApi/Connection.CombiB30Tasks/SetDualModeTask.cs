/*
 * Sends the fixed request "AP7" and reports through ResultValue whether the reply's status text is
 * "A" or "B". TaskResult is never assigned here, so callers must read ResultValue rather than
 * TaskResult.
 */
using System.Collections.Generic;
using System.Text;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30Tasks
{
    public class SetDualModeTask : CombiBTask<bool>
    {
        public SetDualModeTask():base()
        {
            TaskState = TaskState.UnderConstruction;
        }

        public override List<byte> GetCompleteFrameWithoutCrc()
        {
            var frame = new List<byte>()
                {
                    Encoding.ASCII.GetBytes("A")[0],
                    Encoding.ASCII.GetBytes("P")[0],
                    Encoding.ASCII.GetBytes("7")[0]
                };
            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            //Result is not handle
            TaskState = TaskState.TaskCompleted;
            // Takes every byte from index 6 up to the last byte. A 7-byte frame gives an empty
            // string and false, and a shorter one makes GetRange throw.
            var tempList = frame.GetRange(6, frame.Count - 7);
            string responseString = Encoding.ASCII.GetString(tempList.ToArray());
            // A multi-byte status such as "AB" does not match, so only a single 'A' or 'B' gives
            // true.
            ResultValue = responseString == "B" || responseString == "A";
        }
    }
}
