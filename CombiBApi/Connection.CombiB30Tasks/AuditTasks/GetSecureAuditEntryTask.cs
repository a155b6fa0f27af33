/*
 * Reads one secure audit entry, chosen by an index sent as three ASCII digits, and returns the
 * reply's three-digit decimal payload as an int. The constructor stores the index, and
 * GetCompleteFrameWithoutCrc appends it after the read operation character, 'B' and 'S'.
 * AnalyzeCompleteFrame accepts only an 11-byte reply echoing 'S'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Connection.CombiBTaskInterfaces;
namespace Connection.CombiB30Tasks.AuditTasks
{
    public class GetSecureAuditEntryTask : CombiBTask<int>
    {
        /// <summary>
        /// Entry index, formatted with D3 so that 3 becomes "003".
        /// </summary>
        private readonly int _secureAuditEntry;
        public GetSecureAuditEntryTask(int secureAuditEntry):base()
        {
            _secureAuditEntry = secureAuditEntry;
            FunctionNumber = "S";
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
            // A value of 1000 or more gives four digits and a negative value gets a leading minus,
            // which makes the request longer than six bytes.
            frame.AddRange(Encoding.ASCII.GetBytes(_secureAuditEntry.ToString("D3")));//3 bytes ascii
            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            TaskState = TaskState.TaskCompleted;
            if (frame.Count == 11 && frame[6] == Encoding.ASCII.GetBytes(FunctionNumber)[0])
            {
                TaskResult = Result.Successful;
                try
                {
                    // Example: "250" gives 250. Unparsable digits switch the result to Timeout.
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
