/*
 * Reads one audit entry from the device as raw bytes. The constructor stores the entry number and
 * fixes the function letter and the read operation. GetCompleteFrameWithoutCrc builds the request.
 * AnalyzeCompleteFrame takes the reply, marks the task completed, and either keeps the payload or
 * records Result.Timeout.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Connection.CombiBTaskInterfaces;
namespace Connection.CombiB30Tasks.AuditTasks
{
    public class GetAuditEntryTask:CombiBTask<List<byte>>
    {
        /// <summary>
        /// Entry index, sent in the request as zero-padded ASCII digits.
        /// </summary>
        private readonly int _auditEntry;
        public GetAuditEntryTask(int auditEntry):base()
        {
            _auditEntry = auditEntry;
            FunctionNumber = "N";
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
            // D3 pads to at least three digits, so entry 7 gives "007" and 42 gives "042". A value
            // of 1000 or more gives four digits, and a negative value gets a leading minus.
            frame.AddRange(Encoding.ASCII.GetBytes(_auditEntry.ToString("D3"))); // 3 bytes (000 - n) in ascii
            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            TaskState = TaskState.TaskCompleted;
            // A valid reply is exactly 27 bytes with the echoed function letter at index 6. The
            // 19-byte payload then fills indexes 7 to 25, leaving one byte after it.
            if (frame.Count==27 && frame[6] == Encoding.ASCII.GetBytes(FunctionNumber)[0])
            {
                TaskResult = Result.Successful;
                try
                {
                    // The payload is returned undecoded, as a new list taken from frame.
                    ResultValue = frame.GetRange(7, 19);
                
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
