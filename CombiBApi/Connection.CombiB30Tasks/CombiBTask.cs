/*
 * Shared base for every request in this namespace. A subclass builds the outgoing bytes, with no
 * checksum added in these methods, and AnalyzeCompleteFrame then reads the reply. That call sets
 * TaskState, TaskResult and the typed ResultValue, which callers read afterwards.
 */
using System.Collections.Generic;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30Tasks
{
    public abstract class CombiBTask<T> : ICombiBTask
    {
        public abstract List<byte> GetCompleteFrameWithoutCrc();
        public abstract void AnalyzeCompleteFrame(List<byte> frame);
        public string FunctionNumber { get; protected set; }
        public TaskOperation TaskOperation { get; protected set; }
        public T ResultValue { get; protected set; }


        public TaskState TaskState { get; protected set; }
        public Result TaskResult { get; set; }
    }
}
