/*
 * Asks the device how many audit entries it holds and returns the count as an int. The request is
 * the read operation character, 'B' and 'O'. The reply must be 11 bytes echoing 'O' at index 6,
 * and its three ASCII digits are parsed as a decimal number.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30Tasks.AuditTasks
{
    public class GetNumberOfAuditEntries : CombiBTask<int>
    {
        public GetNumberOfAuditEntries():base()
        {
            FunctionNumber = "O";
            TaskOperation = TaskOperation.Read;
            TaskState = TaskState.UnderConstruction;
        }
        public override List<byte> GetCompleteFrameWithoutCrc()
        {
            var frame = new List<byte>()
                { 
                    Encoding.ASCII.GetBytes(Convert.ToChar((int)TaskOperation).ToString())[0],
                    Encoding.ASCII.GetBytes("B")[0], 
                    Encoding.ASCII.GetBytes(FunctionNumber)[0],
                };
            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            TaskState = TaskState.TaskCompleted;
            // 11 bytes = 7 leading bytes + 3 digits + 1 trailing byte.
            if (frame.Count == 11 && frame[6] == Encoding.ASCII.GetBytes(FunctionNumber)[0])
            {
                TaskResult = Result.Successful;
                try
                {
                    // "015" gives 15. If the digits do not parse, the result is set back to
                    // Timeout, so a bad count is not reported as success.
                    ResultValue = Int32.Parse(Encoding.ASCII.GetString(frame.GetRange(7, 3).ToArray()));

                }
                catch (Exception)
                {
                    TaskResult = Result.Timeout;
                }
            }
            else
            {
                TaskResult = Result.Timeout;
            }

        }
    }
}
