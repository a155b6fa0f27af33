/*
 * Requests the lock's date and time by sending the operation character, 'B' and 'P'. The payload
 * of the reply is returned as ASCII text without being parsed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30Tasks
{
    public class GetLockDateTimeTask : CombiBTask<string>
    {
        public GetLockDateTimeTask()
        {
            FunctionNumber = "P";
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
            TaskState = TaskState.Received;
            // Only a frame longer than 8 bytes produces a value. A shorter frame leaves
            // ResultValue null, and TaskResult is not set in this method.
            if (frame.Count > 8)
            {
                // The payload runs from index 7 through the second-to-last byte, so a 20-byte
                // frame gives 12 characters.
                List<byte> bytes = frame.GetRange(7, frame.Count - 8);
                string hexData = Encoding.ASCII.GetString(bytes.ToArray());
                ResultValue = hexData;
            }
        }
    }
}
