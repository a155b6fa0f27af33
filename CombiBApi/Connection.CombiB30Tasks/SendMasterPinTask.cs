/*
 * Sends a master PIN to the device and judges the reply by its length and status text. The request
 * is 'A', 'P' and the PIN's ASCII bytes, with no function letter or operation set. An 8-byte reply
 * succeeds on status "C" and a 9-byte reply on "WC"; anything else is reported as Timeout.
 */
using System.Collections.Generic;
using System.Text;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30Tasks
{
    public class SendMasterPinTask : CombiBTask<bool>
    {
        /// <summary>
        /// Sent as ASCII exactly as given: any non-ASCII character becomes a '?' byte, and the
        /// length is not checked.
        /// </summary>
        private readonly string _masterPin;
        public SendMasterPinTask(string masterPin):base()
        {
            _masterPin = masterPin;
            TaskState = TaskState.UnderConstruction;
        }

        public override List<byte> GetCompleteFrameWithoutCrc()
        {
            var frame = new List<byte>()
                {
                    Encoding.ASCII.GetBytes("A")[0],
                    Encoding.ASCII.GetBytes("P")[0],
                };
            // The PIN follows "AP" directly, with no length prefix or separator.
            frame.AddRange(Encoding.ASCII.GetBytes(_masterPin));
            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            TaskState = TaskState.TaskCompleted;
            // With 8 bytes, GetRange(6, 8 - 7) takes the single status byte at index 6.
            if (frame.Count == 8)
            {
                // S E
                var stateBytevalue = frame.GetRange(6, frame.Count - 7);
                var resultString = Encoding.ASCII.GetString(stateBytevalue.ToArray());
                // Any status other than "C", including "W", is reported as Timeout.
                if (resultString == "C")
                {
                    TaskResult = Result.Successful;
                }
                else
                {
                    TaskResult = Result.Timeout;
                }
            }
            else if (frame.Count == 9)
            {
                // S W C E
                var stateBytevalue = frame.GetRange(6, 2);
                // Indexes 6 and 7 must read exactly "WC". A 9-byte reply with any other pair is
                // treated as Timeout.
                var resultString = Encoding.ASCII.GetString(stateBytevalue.ToArray());
                if (resultString == "WC")
                {
                    TaskResult = Result.Successful;
                }
                else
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
