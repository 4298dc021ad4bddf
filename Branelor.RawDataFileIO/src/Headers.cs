using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// The header at the start of a raw data file.
    /// </summary>
    public class FileHeader
    {
        public string Magic { get; set; } = "";
        public int FileVersion { get; set; }
        public long FPosFirstRecordingHdr { get; set; } = -1;
        public string MeaName { get; set; } = "";
        public string MeaSN { get; set; } = "";
        public string MeaLayout { get; set; } = "";
        public long DateTicks { get; set; }
        public string ProgramName { get; set; } = "";
        public string ProgramVersion { get; set; } = "";
        public Guid Guid { get; set; }
        /// <summary>
        /// Unit of the time stamps and ticks of the file.
        /// </summary>
        public Unit TickUnit { get; set; } = new Unit(enUnit.enSecond, -6);
        public string Comment { get; set; } = "";
        public long CheckSum { get; set; }
    }

    /// <summary>
    /// The header of one recording: its streams, the file-wide entity numbers of their entities
    /// and the file positions the Reader needs to find their chunks.
    /// </summary>
    public class RecordingHeader
    {
        public int RecordingID { get; set; }
        public long FPosFirstChunk { get; set; } = -1;
        public long FPosNextRecordingHdr { get; set; } = -1;
        public long FPosEntitiySizes { get; set; } = -1;
        public string RecordingType { get; set; } = "";
        public long TimeStamp { get; set; }
        public long Duration { get; set; }
        public string Label { get; set; } = "";
        public string Comment { get; set; } = "";

        public Dictionary<Guid, InfoStreamFrame> FrameStreams { get; } = new Dictionary<Guid, InfoStreamFrame>();
        public Dictionary<Guid, InfoStreamAnalog> AnalogStreams { get; } = new Dictionary<Guid, InfoStreamAnalog>();
        public Dictionary<Guid, InfoStreamEvent> EventStreams { get; } = new Dictionary<Guid, InfoStreamEvent>();
        public Dictionary<Guid, InfoStreamSegment> SegmentStreams { get; } = new Dictionary<Guid, InfoStreamSegment>();
        public Dictionary<Guid, InfoStreamTimeStamp> TimeStampStreams { get; } = new Dictionary<Guid, InfoStreamTimeStamp>();

        /// <summary>
        /// Stream, then entity ID within the stream, to the file-wide entity number.
        /// </summary>
        public Dictionary<Guid, Dictionary<int, int>> EntityMap { get; } = new Dictionary<Guid, Dictionary<int, int>>();

        /// <summary>
        /// Entity number to its number of samples (analog, time stamps) or chunks (the others).
        /// </summary>
        public Dictionary<int, long> EntitySizes { get; } = new Dictionary<int, long>();

        /// <summary>
        /// Entity number to the file position of its first chunk.
        /// </summary>
        public Dictionary<int, long> FPosFirstEntityChunk { get; } = new Dictionary<int, long>();

        /// <summary>
        /// Entity number to rows of (time stamp, file position of the chunk).
        /// </summary>
        public Dictionary<int, long[,]> Index { get; } = new Dictionary<int, long[,]>();

        /// <summary>
        /// File position of the entity's first chunk, -1 if it has none.
        /// </summary>
        public long GetFPosFirstDataChunk(int entity)
        {
            long fPos;
            return FPosFirstEntityChunk.TryGetValue(entity, out fPos) ? fPos : -1;
        }

        public enStreamType GetStreamType(Guid stream)
        {
            if (FrameStreams.ContainsKey(stream)) return enStreamType.FRAME;
            if (AnalogStreams.ContainsKey(stream)) return enStreamType.ANALOG;
            if (EventStreams.ContainsKey(stream)) return enStreamType.EVENT;
            if (SegmentStreams.ContainsKey(stream)) return enStreamType.SEGMENT;
            if (TimeStampStreams.ContainsKey(stream)) return enStreamType.TIMESTAMP;
            throw new KeyNotFoundException("Stream " + stream + " is not in recording " + RecordingID);
        }

        /// <summary>
        /// The entity IDs of the stream.
        /// </summary>
        public List<int> GetIDs(Guid stream)
        {
            return new List<int>(EntityMap[stream].Keys);
        }

        public bool ContainsEntity(Guid stream, int id)
        {
            return EntityMap.ContainsKey(stream) && EntityMap[stream].ContainsKey(id);
        }

        /// <summary>
        /// Time per sample of the entity; events, segments and time stamps take it from their first
        /// source channel, or 1 without one.
        /// </summary>
        public long GetTick(Guid stream, int id)
        {
            if (FrameStreams.ContainsKey(stream)) return FrameStreams[stream].Entities.GetItem(id).Tick;
            if (AnalogStreams.ContainsKey(stream)) return AnalogStreams[stream].Entities.GetItem(id).Tick;
            InfoChannel source = FirstSource(stream, id);
            return source != null ? source.Tick : 1;
        }

        /// <summary>
        /// Bytes per sample of the entity: segments take it from their first source channel (or 4),
        /// time stamps are longs.
        /// </summary>
        public int GetRawDataBytes(Guid stream, int id)
        {
            if (FrameStreams.ContainsKey(stream)) return FrameStreams[stream].Entities.GetItem(id).RawDataBytes;
            if (AnalogStreams.ContainsKey(stream)) return AnalogStreams[stream].Entities.GetItem(id).RawDataBytes;
            if (EventStreams.ContainsKey(stream)) return EventStreams[stream].Entities.GetItem(id).RawDataBytes;
            if (TimeStampStreams.ContainsKey(stream)) return sizeof(long);
            InfoChannel source = FirstSource(stream, id);
            return source != null ? source.RawDataBytes : sizeof(int);
        }

        private InfoChannel FirstSource(Guid stream, int id)
        {
            Dictionary<int, InfoChannel> sources = null;
            if (EventStreams.ContainsKey(stream)) sources = EventStreams[stream].Entities.GetItem(id).SourceChannels;
            else if (SegmentStreams.ContainsKey(stream)) sources = SegmentStreams[stream].Entities.GetItem(id).SourceChannels;
            else if (TimeStampStreams.ContainsKey(stream)) sources = TimeStampStreams[stream].Entities.GetItem(id).SourceChannels;
            return sources != null ? sources.Values.FirstOrDefault() : null;
        }
    }
}
