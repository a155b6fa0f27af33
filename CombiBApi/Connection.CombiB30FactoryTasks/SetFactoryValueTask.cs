/*
 * Base of the factory write tasks. Each subclass passes its function char and its value already
 * formatted as text; this class sends them after 'W' and the destination and checks the
 * acknowledgement.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Connection.CombiB30Tasks;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30FactoryTasks
{
    /// <summary>
    /// Writes a factory value in the form that the matching read task reads; the lock acknowledges with "A".
    /// </summary>
    public abstract class SetFactoryValueTask : CombiBTask<bool>
    {
        /// <summary>
        /// Raw device byte, written into the frame as given.
        /// </summary>
        private readonly byte _destination;
        private readonly string _value;

        protected SetFactoryValueTask(string functionNumber, string value, byte destination) : base()
        {
            _destination = destination;
            _value = value;
            FunctionNumber = functionNumber;
            TaskOperation = TaskOperation.Write;
            TaskState = TaskState.UnderConstruction;
        }

        /// <summary>
        /// For example, SetBgrNumberTask(42, d) sends 'W', d, 'B' and the ASCII chars "0042".
        /// </summary>
        public override List<byte> GetCompleteFrameWithoutCrc()
        {
            var frame = new List<byte>()
                {
                    Encoding.ASCII.GetBytes(Convert.ToChar((int)TaskOperation).ToString())[0],
                    _destination,
                    Encoding.ASCII.GetBytes(FunctionNumber)[0],
                };
            frame.AddRange(Encoding.ASCII.GetBytes(_value));
            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            TaskState = TaskState.TaskCompleted;
            // Only an 8-byte answer with 'A' at index 6 counts. Anything else sets Timeout, which
            // is the same value as Error and Failure.
            if (frame.Count == 8 && frame[6] == Encoding.ASCII.GetBytes("A")[0])
            {
                TaskResult = Result.Successful;
                ResultValue = true;
            }
            else
            {
                TaskResult = Result.Timeout;
            }
        }
    }
}
