/*
 * Sends the operation character, 'B' and 'J'. The payload text of the reply becomes a flag that is
 * true only when the text is exactly "1".
 */
using System;
using System.Collections.Generic;
using System.Text;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30Tasks
{
    public class GetDualModeTask : CombiBTask<bool>
    {
        public GetDualModeTask()
        {
            FunctionNumber = "J";
            TaskOperation = TaskOperation.Get;
            TaskState = TaskState.NotReceived;
        }

        public override List<byte> GetCompleteFrameWithoutCrc()
        {
            var frame = new List<byte>();
            frame.Add(Encoding.ASCII.GetBytes(Convert.ToChar((int) TaskOperation).ToString())[0]);
            frame.Add(Encoding.ASCII.GetBytes("B")[0]);
            frame.Add(Encoding.ASCII.GetBytes(FunctionNumber)[0]);

            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            // TaskState becomes Received only for frames longer than 7 bytes. An 8-byte frame
            // gives an empty payload, so ResultValue is false.
            if (frame.Count > 7)
            {
                TaskState = TaskState.Received;
                var bytes = frame.GetRange(7, frame.Count - 8);
                var hexData = Encoding.ASCII.GetString(bytes.ToArray());
                // Any other text, such as "0" or "01", gives false.
                ResultValue = hexData == "1";
            }
        }
    }
}
