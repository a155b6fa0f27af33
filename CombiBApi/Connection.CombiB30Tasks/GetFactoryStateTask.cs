/*
 * Queries the factory state of the addressed unit. The request is the operation character, the
 * caller's destination byte and 'H'. The two characters at indexes 7 and 8 of the reply become the
 * result string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30Tasks
{
    public class GetFactoryStateTask : CombiBTask<string>
    {
        /// <summary>
        /// This byte is sent unchanged as the second request byte, the position where most other
        /// requests put ASCII 'B'.
        /// </summary>
        private readonly byte _destination;
        
        public GetFactoryStateTask(byte destination)
        {
            _destination = destination;
            FunctionNumber = "H";
            TaskOperation = TaskOperation.Get;
            TaskState = TaskState.NotReceived;
        }

        public override List<byte> GetCompleteFrameWithoutCrc()
        {
            var frame = new List<byte>
            {
                Encoding.ASCII.GetBytes(Convert.ToChar((int) TaskOperation).ToString())[0],
                _destination,
                Encoding.ASCII.GetBytes(FunctionNumber)[0],
            };

            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            TaskState = TaskState.Received;
            // The reply must be exactly 10 bytes with 'H' echoed at index 6. Otherwise the result
            // is Error and ResultValue stays null.
            if (frame.Count == 10 && frame[6] == Encoding.ASCII.GetBytes(FunctionNumber)[0])
            {
                TaskResult = Result.Ok;
                ResultValue = Encoding.ASCII.GetString(frame.GetRange(7, 2).ToArray());
            }
            else
            {
                TaskResult = Result.Error;
            }
        }
    }
}
