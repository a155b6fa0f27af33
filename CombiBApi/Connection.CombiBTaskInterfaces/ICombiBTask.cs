/*
 * A task builds its request frame without CRC, then reads the answer frame and sets TaskResult.
 */
using System.Collections.Generic;

namespace Connection.CombiBTaskInterfaces
{
    public interface ICombiBTask
    {
        List<byte> GetCompleteFrameWithoutCrc();

        void AnalyzeCompleteFrame(List<byte> frame);

        Result TaskResult { get; set; }
    }
}
