/*
 * Carries one progress report from a tool: which tool, which stream and stream type, and the
 * timestamp reached, all fixed at construction and read-only afterwards.
 */
using System;

namespace Branelor.CMOS.Base
{
    public class ProgressEventArgs : EventArgs
    {
        public int ToolID { get; private set; }
        public DataStream.enStreamType StreamType { get; private set; }
        public Guid Stream { get; private set; }
        public long TimeStamp { get; private set; }

        public ProgressEventArgs(int toolID, DataStream.enStreamType streamType, Guid stream, long timeStamp)
        {
            ToolID = toolID;
            StreamType = streamType;
            Stream = stream;
            TimeStamp = timeStamp;
        }
    }
}
