/*
 * Writes a date and time to the device. The request is the write operation character, 'B' and 'P',
 * followed by the timestamp as 14 ASCII digits. An 8-byte reply with 'A' at index 6 counts as
 * success, and anything else as Timeout.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30Tasks
{
    public class SetLockDateTimeTask:CombiBTask<bool>
    {
        private readonly DateTime _dateTime;
        public SetLockDateTimeTask(DateTime dateTime):base()
        {
            _dateTime = dateTime;
            FunctionNumber = "P";
            TaskOperation = TaskOperation.Write;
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
            // The format order is hour, minute, second, day, month and four-digit year, each
            // zero-padded, so 09:05:03 becomes "090503" ahead of the date digits. The DateTime's
            // Kind is not used, so no time-zone conversion happens.
            frame.AddRange(Encoding.ASCII.GetBytes(_dateTime.ToString("HHmmssddMMyyyy")));
            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            TaskState = TaskState.TaskCompleted;
            // Unlike the read tasks, index 6 is compared with 'A' rather than with the function
            // letter.
            if (frame.Count == 8 && frame[6] == Encoding.ASCII.GetBytes("A")[0])
            {
                TaskResult = Result.Successful;            
            }
            else
            {
                TaskResult = Result.Timeout;
            }
        }
    }
}
