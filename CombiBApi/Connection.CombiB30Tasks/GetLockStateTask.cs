/*
 * Requests the lock state by sending the operation character, 'B' and 'U'. The single status
 * letter of a nine-byte reply is mapped to a LockState value. Any other frame or letter is marked
 * Error.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Connection.CombiBTaskInterfaces;
using Core.ApiInterfaces;

namespace Connection.CombiB30Tasks
{
    public class GetLockStateTask : CombiBTask<LockState>
    {
        public GetLockStateTask()
        {
            FunctionNumber = "U";
            TaskOperation = TaskOperation.Get;
            TaskState = TaskState.NotReceived;
        }

        public override List<byte> GetCompleteFrameWithoutCrc()
        {
            var frame = new List<byte>
            {
                Encoding.ASCII.GetBytes(Convert.ToChar((int) TaskOperation).ToString())[0],
                Encoding.ASCII.GetBytes("B")[0],
                Encoding.ASCII.GetBytes(FunctionNumber)[0],
            };

            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            TaskState = TaskState.Received;
            // The reply must be exactly 9 bytes with 'U' echoed at index 6. The status letter then
            // sits at index 7, just before the final byte.
            if (frame.Count == 9 && frame[6] == Encoding.ASCII.GetBytes(FunctionNumber)[0])
            {
                TaskResult = Result.Ok;
                // 'O' maps to Open, 'C' to Closed and 'K' to WaitingForDualCode. The comparison is
                // case-sensitive, so 'o' is treated as unknown.
                if (frame[7] == Encoding.ASCII.GetBytes("O")[0])
                {
                    ResultValue = LockState.Open;
                }
                else if (frame[7] == Encoding.ASCII.GetBytes("C")[0])
                {
                    ResultValue = LockState.Closed;
                }
                else if (frame[7] == Encoding.ASCII.GetBytes("K")[0])
                {
                    ResultValue = LockState.WaitingForDualCode;
                }
                else
                {
                    // An unknown letter turns the Ok set above into Error, and ResultValue keeps
                    // the default value of the enum.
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
