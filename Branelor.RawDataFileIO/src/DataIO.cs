/*
 * Holds what a raw data file writer and reader share: the format constants, the contract for each
 * side and the exception for a bad file. DataIO supplies the field terminator, the width of the
 * header comment fields and the tag written as FileID to its subclasses. IWriter covers opening a
 * file, writing the file and recording headers, writing chunks for each stream kind, finishing a
 * recording with its duration, and closing. IRawDataReader either sets a position and then reads
 * chunk by chunk, or fetches whole ranges by recording.
 */
using System;
using System.Collections.Generic;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Base of Reader and Writer: the constants of the raw data file format.
    /// </summary>
    public abstract class DataIO
    {
        /// <summary>
        /// Ends every field of the file.
        /// </summary>
        protected string eol = "\r\n";

        /// <summary>
        /// Width of the Comment fields of the file and recording headers.
        /// </summary>
        protected int fieldCommentSize = 500;

        /// <summary>
        /// Written as FileID at the start of every file.
        /// </summary>
        protected string Magic = "MSRD";
    }

    /// <summary>
    /// Writing a raw data file.
    /// </summary>
    public interface IWriter
    {
        void Open(string fileName);
        void WriteFileHdr(FileHeader hdr);
        void WriteRecordingHdr(RecordingHeader hdr);
        /// <summary>
        /// Frame, analog, event, segment and average writes are generic over a struct element type
        /// and take a typeSize next to the data.
        /// </summary>
        void WriteFrame<T>(Guid stream, int id, long timeStamp, T[] data, int typeSize) where T : struct;
        void WriteAnalog<T>(Guid stream, int id, long timeStamp, T[] data, int typeSize) where T : struct;
        void WriteEvent<T>(Guid stream, int id, long timeStamp, long duration, T[] data, int typeSize) where T : struct;
        void WriteSegment<T>(Guid stream, int id, long timeStamp, Dictionary<int, T[]> data, int typeSize) where T : struct;
        /// <summary>
        /// Time stamp chunks carry long values, so this write takes neither a type parameter nor a
        /// typeSize.
        /// </summary>
        void WriteTimeStamp(Guid stream, int id, long from, long to, long[] data);
        /// <summary>
        /// An average chunk holds a mean and a stddev array together with a sample count.
        /// </summary>
        void WriteAverage<T>(Guid stream, int id, long from, long to, T[] mean, T[] stddev, int samples, int typeSize) where T : struct;
        void FinishRecording(long duration);
        void Close();
    }

    /// <summary>
    /// Positioning in and reading from an opened raw data file.
    /// </summary>
    public interface IRawDataReader
    {
        /// <summary>
        /// Each overload returns a bool and narrows the position by recording and stream, and
        /// optionally by entity id, a list of channel IDs, a time stamp and a direction.
        /// </summary>
        bool SetReaderPosition(int recording, Guid stream, int id);
        bool SetReaderPosition(int recording, Guid stream);
        bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp);
        bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp, bool forward);
        bool SetReaderPosition(int recording, Guid stream, long timeStamp);
        bool SetReaderPosition(int recording, Guid stream, List<int> channelIDs, long timeStamp);
        /// <summary>
        /// Unlike the Get methods, the ReadNext methods take no recording number and return one
        /// chunk per call.
        /// </summary>
        DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int typeSize) where T : struct;
        DataChunk<T> ReadNextAnalogForTheSameID<T>(Guid stream, int id, int typeSize) where T : struct;
        DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int typeSize) where T : struct;
        DataAverage<T> ReadNextAverage<T>(Guid stream, int averageID, int typeSize) where T : struct;
        DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int typeSize) where T : struct;
        /// <summary>
        /// Returns numberOfSegments segments in one call, in the direction that forward gives.
        /// </summary>
        List<DataSegment<T>> ReadSegments<T>(Guid stream, int segmentID, int typeSize, int numberOfSegments, bool forward) where T : struct;
        DataEvent<T> ReadNextEvent<T>(Guid stream, int eventID, int typeSize) where T : struct;
        DataTimeStamp ReadNextTimeStamp(Guid stream, int timeStampID);
        /// <summary>
        /// The Get methods name the recording themselves and return whole collections or arrays
        /// instead of one chunk.
        /// </summary>
        List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int eventID) where T : struct;
        long[] GetTimeStamps(int recording, Guid stream, int timeStampID);
        long[] GetTimeStamps(int recording, Guid stream, int timeStampID, long from, long to);
        DataTimeStamp GetDataTimeStamp(int recording, Guid stream, int timeStampID, long from, long to);
        /// <summary>
        /// Unlike the other Get methods, this one is fixed to int segment data and returns an extra
        /// flag through an out parameter.
        /// </summary>
        List<DataSegment<int>> GetDataSegment(int recording, Guid stream, int segmentID, long from, long to, out bool segmentWithTimestampLargerThanToExits);
        Dictionary<int, Dictionary<long, T[]>> GetChannelData<T>(int recording, Guid stream, IEnumerable<int> channelIDs, long from, long to) where T : struct;
        Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID, long from, long to) where T : struct;
        Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID) where T : struct;
        RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID) where T : struct;
        RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID, long from, long to) where T : struct;
        Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex) where T : struct;
        Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex, long from, long to) where T : struct;
    }

    /// <summary>
    /// A raw data file that is missing or not in the expected format.
    /// </summary>
    public class ExcFileIO : Exception
    {
        /// <summary>
        /// Stores only the message, which it passes to the Exception base constructor.
        /// </summary>
        public ExcFileIO(string message) : base(message)
        {
        }
    }
}
