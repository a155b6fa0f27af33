/*
 * Reads a version value sent as six hexadecimal ASCII characters from the unit chosen by the
 * destination byte, using function letter 'C'. The reply must be 14 bytes echoing 'C' at index 6.
 * Its six hex characters at indexes 7 to 12 become a long, except that an all-0x46 field leaves
 * ResultValue at its default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30Tasks.AuditTasks
{
    public class GetVersionNumberTask:CombiBTask<long>
    {
        private readonly byte _destination;
        public GetVersionNumberTask(byte destination):base()
        {
            _destination = destination;
            FunctionNumber = "C";
            TaskOperation = TaskOperation.Read;
            TaskState = TaskState.UnderConstruction;
        }
        public override List<byte> GetCompleteFrameWithoutCrc()
        {
            var frame = new List<byte>()
                { 
                    Encoding.ASCII.GetBytes(Convert.ToChar((int)TaskOperation).ToString())[0], 
                    _destination, 
                    Encoding.ASCII.GetBytes(FunctionNumber)[0] 
                };
            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            TaskState = TaskState.TaskCompleted;
            // 14 bytes = 7 leading bytes + 6 hex characters + 1 trailing byte.
            if (frame.Count == 14 && frame[6] == Encoding.ASCII.GetBytes(FunctionNumber)[0])
            {
                TaskResult = Result.Successful;
                var tempList = frame.GetRange(7, 6);
                if (tempList.All(f => f == 0x46))
                {
                    //nothing to do
                }
                else
                {
                    try
                    {
                        // Example: "01020A" is 0x01020A = 65536 + 512 + 10 = 66058. Six hex digits
                        // fit within a long, so the result is never negative. Invalid text is
                        // ignored, leaving TaskResult Successful.
                        ResultValue = Int64.Parse(Encoding.ASCII.GetString(frame.GetRange(7, 6).ToArray()), NumberStyles.HexNumber);//hexformat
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
