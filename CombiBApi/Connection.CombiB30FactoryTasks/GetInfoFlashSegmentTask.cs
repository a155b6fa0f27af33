/*
 * Builds the read request for one row of an info flash segment and takes the row's text out of the
 * lock's answer. The request is the operation char 'R', a literal 'B', the function char 'I', then
 * the segment name and row number. The answer is accepted only by its length and the echoed
 * function char.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Connection.CombiB30Tasks;
using Connection.CombiBTaskInterfaces;

namespace Connection.CombiB30FactoryTasks
{
    /// <summary>
    /// Reads one row (16 bytes, as 32 hex chars) of an info flash segment (A - D) of the lock.
    /// </summary>
    public class GetInfoFlashSegmentTask : CombiBTask<string>
    {
        public GetInfoFlashSegmentTask(string segment, int segmentRow) : base()
        {
            Segment = segment;
            SegmentRow = segmentRow;
            FunctionNumber = "I";
            TaskOperation = TaskOperation.Read;
            TaskState = TaskState.UnderConstruction;
        }

        public string Segment { get; private set; }

        public int SegmentRow { get; private set; }

        public override List<byte> GetCompleteFrameWithoutCrc()
        {
            var frame = new List<byte>()
                {
                    Encoding.ASCII.GetBytes(Convert.ToChar((int)TaskOperation).ToString())[0],
                    Encoding.ASCII.GetBytes("B")[0],
                    Encoding.ASCII.GetBytes(FunctionNumber)[0],
                };
            // Segment and row are sent as text. Segment "A" with row 3 gives "A3", and a two-digit
            // row such as 12 gives three chars, "A12".
            frame.AddRange(Encoding.ASCII.GetBytes(Segment + SegmentRow));
            return frame;
        }

        public override void AnalyzeCompleteFrame(List<byte> frame)
        {
            // The task is marked completed before the check, so a wrong answer still ends the
            // task, only with the failing result.
            TaskState = TaskState.TaskCompleted;
            if (frame.Count == 40 && frame[6] == Encoding.ASCII.GetBytes(FunctionNumber)[0])
            {
                TaskResult = Result.Successful;
                // The row is the 32 chars at indexes 7 to 38; a 40-byte answer holds one more byte
                // after them.
                ResultValue = Encoding.ASCII.GetString(frame.GetRange(7, 32).ToArray());
            }
            else
            {
                TaskResult = Result.Timeout;
            }
        }
    }
}
