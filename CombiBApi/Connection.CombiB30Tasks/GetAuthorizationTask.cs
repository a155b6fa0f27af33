/*
 * Requests the authorization flags by sending the operation character, 'B' and 'W'. It decodes the
 * hex text in the reply into an AuthorizationDto. Each of the three flags is the inverse of one of
 * the low bits of that value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Connection.CombiBTaskInterfaces;
using Connection.Dto;

namespace Connection.CombiB30Tasks
{
    public class GetAuthorizationTask : CombiBTask<AuthorizationDto>
    {
        public GetAuthorizationTask()
        {
            FunctionNumber = "W";
            TaskOperation = TaskOperation.Get;
            TaskState = TaskState.NotReceived;
        }

        public override List<byte> GetCompleteFrameWithoutCrc()
        {
            // The numeric value of TaskOperation.Get is used as a character code to form the first
            // byte.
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
            // A frame of 8 bytes or fewer leaves ResultValue null. TaskResult is not set anywhere
            // in this method.
            if (frame.Count > 8)
            {
                // The payload runs from index 7 up to, but not including, the last byte. For
                // example, a 10-byte frame yields the bytes at indexes 7 and 8.
                var bytes = frame.GetRange(7, frame.Count - 8);
                var hexData = Encoding.ASCII.GetString(bytes.ToArray());
                // The hex text "05" parses to 5. Text that is not hex throws here, because nothing
                // in this method catches it.
                var binaries = UInt32.Parse(hexData, NumberStyles.AllowHexSpecifier);
                var dataUint32 = BitConverter.GetBytes(binaries);
                // Only the first byte from BitConverter is kept, and on a little-endian machine
                // that is the lowest byte of the value.
                var dataBitArray = new BitArray(new[] {dataUint32[0]});

                // A set bit means the flag is false. With the value 5, bits 0 and 2 are set, so
                // ManagerCanChangeTimeDelay and ManagerIsAvailable are false and
                // ManagerCanAdjustDualCode is true.
                var authorization = new AuthorizationDto
                                    {
                                        ManagerCanChangeTimeDelay = !dataBitArray[0],
                                        ManagerCanAdjustDualCode = !dataBitArray[1],
                                        ManagerIsAvailable = !dataBitArray[2],
                                    };
                ResultValue = authorization;
            }
        }
    }
}
