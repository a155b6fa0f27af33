/*
 * Sets the external input configuration. The request is the operation character, 'B', 'R', an
 * ASCII '0' and the caller's raw byte. Only an eight-byte reply with 'A' at index 6 is Ok.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30Tasks
{
    public class SetExternalInputConfigurationTask : CombiBTask<bool>
    {
        /// <summary>
        /// The byte is placed in the frame unchanged, with no range check.
        /// GetExternalInputConfigurationTask reads a raw byte back at index 8 of its reply.
        /// </summary>
        private readonly byte _externalInputType;

        public SetExternalInputConfigurationTask(byte externalInputType)
        {
            _externalInputType = externalInputType;
            FunctionNumber = "R";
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
                0x30, // 0
                _externalInputType,
            };

            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            TaskState = TaskState.Received;
            // The length is tested first, so a short reply cannot throw on index 6.
            if (frame.Count == 8 && frame[6] == Encoding.ASCII.GetBytes("A")[0])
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
