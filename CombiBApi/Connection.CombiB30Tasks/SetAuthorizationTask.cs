/*
 * Writes the three authorization flags. Each flag is inverted into one of bits 0 to 2 of a single
 * byte. That byte is appended as two hex characters after the operation character, 'B' and 'W'.
 * GetAuthorizationTask decodes the same inverted bit layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Connection.CombiBTaskInterfaces;
using Connection.Dto;

namespace Connection.CombiB30Tasks
{
    public class SetAuthorizationTask : CombiBTask<bool>
    {
        private AuthorizationDto _authorization;
        
        public SetAuthorizationTask(AuthorizationDto authorization)
        {
            _authorization = authorization;
            FunctionNumber = "W";
            TaskOperation = TaskOperation.Set;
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

            // Bits 3 to 7 stay clear, so the byte ranges from 0x00 to 0x07.
            var data1 = new BitArray(8, false)
                        {
                            [0] = !_authorization.ManagerCanChangeTimeDelay,
                            [1] = !_authorization.ManagerCanAdjustDualCode,
                            [2] = !_authorization.ManagerIsAvailable
                        };
            var data2 = new byte[1];
            // CopyTo places bit 0 of the BitArray in the lowest bit of the byte. With all three
            // flags false, bits 0–2 are set, giving 0x07.
            data1.CopyTo(data2, 0);
            // For a single byte, BitConverter.ToString yields two uppercase hex digits with no
            // dash. So 0x07 becomes "07", and the frame ends with '0', '7'.
            var hex = BitConverter.ToString(data2);
            byte[] dataString = Encoding.ASCII.GetBytes(hex);
            frame.AddRange(dataString);
            
            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            TaskState = TaskState.Received;
            // An eight-byte reply with either 'A' or 'B' at index 6 counts as success.
            if ((frame.Count == 8 && frame[6] == Encoding.ASCII.GetBytes("A")[0]) ||
                (frame.Count == 8 && frame[6] == Encoding.ASCII.GetBytes("B")[0]))
            {
                TaskResult = Result.Ok;
            }
            else
            {
                TaskResult = Result.Error;
            }
        }
    }
}
