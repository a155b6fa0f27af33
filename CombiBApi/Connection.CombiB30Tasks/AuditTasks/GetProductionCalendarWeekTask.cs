/*
 * Reads a two-digit decimal week number from the unit chosen by the destination byte. The request
 * carries the read operation character, the destination and 'D'. A 10-byte reply echoing 'D' is
 * decoded from its two ASCII digits at indexes 7 and 8, unless both are 0x46.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30Tasks.AuditTasks
{
    public class GetProductionCalendarWeekTask:CombiBTask<int>
    {
        /// <summary>
        /// Sent as the second request byte, where tasks without an address send 'B'.
        /// </summary>
        private readonly byte _destination;
        public GetProductionCalendarWeekTask(byte destination):base()
        {
            _destination = destination;
            FunctionNumber = "D";
            TaskOperation = TaskOperation.Read;
            TaskState = TaskState.UnderConstruction;
        }
        public override List<byte> GetCompleteFrameWithoutCrc()
        {
            var frame = new List<byte>()
                { 
                    Encoding.ASCII.GetBytes(Convert.ToChar((int)TaskOperation).ToString())[0], 
                    _destination, 
                    Encoding.ASCII.GetBytes(FunctionNumber)[0],
                };
            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            TaskState = TaskState.TaskCompleted;
            // 10 bytes = 7 leading bytes + 2 digits + 1 trailing byte.
            if (frame.Count == 10 && frame[6] == Encoding.ASCII.GetBytes(FunctionNumber)[0])
            {
                TaskResult = Result.Successful;
                var tempList = frame.GetRange(7, 2);
                // Two 0x46 bytes ("FF") mean success with ResultValue left at its default.
                if (tempList.All(f => f == 0x46))
                {
                   //nothing to do
                }
                else
                {
                    try
                    {
                        // The digits are decimal, not hex, so "07" gives 7. A parse failure is
                        // caught and ignored, so TaskResult stays Successful.
                        ResultValue = Int32.Parse(Encoding.ASCII.GetString(frame.GetRange(7, 2).ToArray()));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                TaskResult = Result.Timeout;
            }

        }
    }
}
