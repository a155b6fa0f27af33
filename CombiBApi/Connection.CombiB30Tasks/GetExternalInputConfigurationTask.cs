/*
 * Asks for the external input configuration by sending the operation character, 'B' and 'R'. It
 * accepts only a ten-byte reply that echoes 'R' at index 6. The result is the raw byte at index 8.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30Tasks
{
    public class GetExternalInputConfigurationTask : CombiBTask<byte>
    {
        public GetExternalInputConfigurationTask()
        {
            FunctionNumber = "R";
            TaskOperation = TaskOperation.Get;
            TaskState = TaskState.NotReceived;
        }

        public override List<byte> GetCompleteFrameWithoutCrc()
        {
            var frame = new List<byte>();
            frame.Add(Encoding.ASCII.GetBytes(Convert.ToChar((int) TaskOperation).ToString())[0]);
            frame.Add(Encoding.ASCII.GetBytes("B")[0]);
            frame.Add(Encoding.ASCII.GetBytes(FunctionNumber)[0]);

            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            TaskState = TaskState.Received;
            // The echo is compared against FunctionNumber, so a reply meant for a different
            // function is marked Error.
            if (frame.Count == 10 && frame[6] == Encoding.ASCII.GetBytes(FunctionNumber)[0])
            {
                TaskResult = Result.Ok;
                try
                {
                    // The byte at index 8 is taken as is and not parsed as a digit, and index 7 is
                    // not read. SetExternalInputConfigurationTask likewise sends ASCII '0' before
                    // its raw value byte.
                    ResultValue = frame.GetRange(8, 1)[0];
                }
                catch (Exception)
                {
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
