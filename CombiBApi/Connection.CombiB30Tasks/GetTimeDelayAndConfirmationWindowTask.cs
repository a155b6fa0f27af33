/*
 * Fetches two settings by sending the operation character, 'B' and 'L'. A twelve-byte reply is
 * parsed into a two-item list: time delay, then confirmation window. Each value is a two-digit
 * decimal number.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30Tasks
{
    public class GetTimeDelayAndConfirmationWindow : CombiBTask<List<int>>
    {
        public GetTimeDelayAndConfirmationWindow()
        {
            FunctionNumber = "L";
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
            // The reply must be exactly 12 bytes with 'L' echoed at index 6. Any other frame is
            // Error.
            if (frame.Count == 12 && frame[6] == Encoding.ASCII.GetBytes(FunctionNumber)[0])
            {
                TaskResult = Result.Ok;
                try
                {
                    // Indexes 7–8 and 9–10 hold the two values, so the reply text "0530" gives [5,
                    // 30]. SetTimeDelayAndConfirmationWindowTask writes the same layout.
                    var list = new List<int>
                    {
                        int.Parse(Encoding.ASCII.GetString(frame.GetRange(7, 2).ToArray())),
                        int.Parse(Encoding.ASCII.GetString(frame.GetRange(9, 2).ToArray()))
                    };
                    ResultValue = list;
                }
                catch (Exception)
                {
                    // A non-numeric field throws an exception, which turns the Ok back into Error
                    // and leaves ResultValue null.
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
