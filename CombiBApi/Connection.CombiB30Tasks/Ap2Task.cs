/*
 * Builds the three-byte request "AP2" and judges the reply only by its length and one byte. An
 * eight-byte reply with ASCII 'C' at index 6 is Ok, and any other reply is Error.
 */
using System.Collections.Generic;
using System.Text;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30Tasks
{
    public class Ap2Task : CombiBTask<bool>
    {
        public Ap2Task()
        {
            FunctionNumber = "2";
            TaskState = TaskState.NotReceived;
        }

        public override List<byte> GetCompleteFrameWithoutCrc()
        {
            var frame = new List<byte>
            {
                Encoding.ASCII.GetBytes("A")[0],
                Encoding.ASCII.GetBytes("P")[0],
                Encoding.ASCII.GetBytes(FunctionNumber)[0]
            };

            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            TaskState = TaskState.Received;
            // The length test runs first, so a reply shorter than 7 bytes never has index 6 read
            // and cannot throw. A longer reply is rejected the same way.
            if (frame.Count == 8 && frame[6] == Encoding.ASCII.GetBytes("C")[0])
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
