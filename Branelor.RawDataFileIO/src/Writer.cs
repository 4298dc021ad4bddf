/*
 * Writes a recording file made of fixed-width text fields, each "name=value" padded to a set width
 * and ended by the base class's line ending, mixed with blocks of raw binary samples. A caller
 * opens the file and writes the file header once. Then, for each recording, it writes a recording
 * header, any number of data chunks through the typed Write methods, and FinishRecording, and at
 * the end calls Close. Links to later parts of the file are first written as -1 placeholders whose
 * positions are remembered; once the target exists, the writer seeks back, overwrites the
 * placeholder with a field of the same width and seeks to the end again. Data chunks are chained
 * both ways across all entities of a recording and, separately, per entity, and FinishRecording
 * appends per-entity sizes and a sparse per-entity index of key and position pairs. The per-entity
 * dictionaries are filled while the stream descriptions are written and are cleared by the next
 * recording header.
 */
namespace Branelor.RawDataFileIO
{
    using Branelor.DataStream;
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Every public write method except Open and Close takes writeLock, so writes from several
    /// threads are serialized and each chunk, together with its back-patches, lands in one piece.
    /// The private helpers do not lock and rely on being called from inside a locked method.
    /// </summary>
    public class Writer : DataIO, IWriter
    {
        /// <summary>
        /// Header of the recording in progress. Data writers map (stream, id) to an entity number
        /// through its EntityMap and add to its EntitySizes, so a data write before the first
        /// WriteRecordingHdr fails on the null field.
        /// </summary>
        private RecordingHeader recordingHdr;
        private BinaryWriter file;
        /// <summary>
        /// One lock for all writers, because the seek, patch and seek-back sequences move the
        /// single stream position; two interleaved writes would append or patch at the wrong
        /// offset.
        /// </summary>
        private object writeLock = new object();
        /// <summary>
        /// Fields named hdrFPos hold the position of a -1 placeholder still to be overwritten,
        /// fields named fPos hold the position of something already written, and -1 means no
        /// position yet. This one is the file header's pointer to the first recording header.
        /// </summary>
        private long hdrFPosFirstRecordingHdr = -1L;
        /// <summary>
        /// The FPosNext placeholder to patch with the next chunk's start: the recording header's
        /// own at first, then the one inside the latest chunk.
        /// </summary>
        private long hdrFPosNextSegmentHdr = -1L;
        /// <summary>
        /// Duration field of the current recording header, patched by FinishRecording and then set
        /// back to -1 so it is not patched twice.
        /// </summary>
        private long hdrFPosDuration = -1L;
        /// <summary>
        /// Start of the EntitySizes block that FinishRecording appends; its value is patched into
        /// the recording header.
        /// </summary>
        private long fPosEntitySizes = -1L;
        /// <summary>
        /// FPosEntitySizes placeholder in the current recording header.
        /// </summary>
        private long hdrFPosEntitySizes = -1L;
        /// <summary>
        /// Start of the current recording header, written into the previous recording's
        /// FPosNextRecordingHdr or into the file header.
        /// </summary>
        private long fPosNextRecordingHdr = -1L;
        /// <summary>
        /// Placeholder in the latest recording header for the next recording's start.
        /// WriteRecordingHdr does not reset it, which is what links each recording to the one after
        /// it.
        /// </summary>
        private long hdrFPosNextRecordingHdr = -1L;
        /// <summary>
        /// Start of the chunk written most recently.
        /// </summary>
        private long fPosDataChunkHdr = -1L;
        /// <summary>
        /// Start of the previous chunk of any entity in this recording, written as FPosPrev; -1 for
        /// the recording's first chunk.
        /// </summary>
        private long fPosPrevSegmentHdr = -1L;
        /// <summary>
        /// Per entity, the FPosNextID placeholder to patch: first the one in the entity's stream
        /// description, then the one in its latest chunk.
        /// </summary>
        private Dictionary<int, long> hdrFPosNextChSegmentHdr = new Dictionary<int, long>();
        /// <summary>
        /// Per entity, the start of its previous chunk, written as FPosPrevID; starts at -1 for
        /// each recording.
        /// </summary>
        private Dictionary<int, long> fPosPrevChSegmentHdr = new Dictionary<int, long>();
        /// <summary>
        /// Per entity, the FPosIndex placeholder in its stream description, patched by
        /// FinishRecording.
        /// </summary>
        private Dictionary<int, long> hdrFPosIndex = new Dictionary<int, long>();
        /// <summary>
        /// Per entity, where FinishRecording wrote its index block.
        /// </summary>
        private Dictionary<int, long> fPosIndex = new Dictionary<int, long>();
        /// <summary>
        /// Sparse index per entity as a flat list of pairs: a key, then the chunk's start position.
        /// The key is the time passed to WriteDataHeader, which for averages is the chunk number.
        /// </summary>
        private Dictionary<int, List<long>> index = new Dictionary<int, List<long>>();
        /// <summary>
        /// Chunks written so far for each entity in this recording; the data writers increment it
        /// after WriteDataHeader.
        /// </summary>
        private Dictionary<int, int> indexCount = new Dictionary<int, int>();
        /// <summary>
        /// Every how many chunks an index pair is added: 100 for frame entities, 10 for all others.
        /// </summary>
        private Dictionary<int, int> indexInterval = new Dictionary<int, int>();
        /// <summary>
        /// Reusable byte buffers that start at length 1 and are reallocated only when a write needs
        /// a different byte count. WriteAnalog and WriteFrame share this one, which works because
        /// both hold the lock while using it.
        /// </summary>
        private byte[] writeDataByteBuffer = new byte[1];
        private byte[] writeTimeStampByteBuffer = new byte[1];
        private byte[] writeSegmentByteBuffer = new byte[1];
        private byte[] writeEventByteBuffer = new byte[1];

        /// <summary>
        /// FinishRecording has to run first for the last recording, otherwise its size, duration
        /// and index pointers keep the values written with the header.
        /// </summary>
        public void Close()
        {
            this.file.Close();
        }

        /// <summary>
        /// Appends the closing blocks of the current recording and then back-patches its header.
        /// Call it once per recording, after the last chunk: fPosIndex is cleared only by
        /// WriteRecordingHdr, so a second call throws on Add for an entity that is already there.
        /// </summary>
        public void FinishRecording(long duration)
        {
            lock (this.writeLock)
            {
                // The EntitySizes block is a count field followed by an Entity and Size pair per
                // entity. Size is the sample count for analog and timestamp entities and the chunk
                // count for the others.
                this.fPosEntitySizes = this.file.BaseStream.Position;
                this.WriteField(50, "EntitySizes", this.recordingHdr.EntitySizes.Count.ToString());
                foreach (int entity in this.recordingHdr.EntitySizes.Keys)
                {
                    this.WriteField(50, "Entity", entity.ToString());
                    this.WriteField(50, "Size", this.recordingHdr.EntitySizes[entity].ToString());
                }
                // The keys are copied once so that the loop writing the blocks and the loop
                // patching the headers visit the entities in the same order.
                List<int> entities = new List<int>(this.index.Keys);
                for (int i = 0; i < entities.Count; i++)
                {
                    int entity = entities[i];
                    // Each long becomes 8 raw bytes, and Size counts longs, which is twice the
                    // number of entries. For example, 25 analog chunks at interval 10 are indexed
                    // at chunks 0, 10 and 20, giving 6 longs, Size=6 and 48 bytes.
                    byte[] indexBytes = new byte[this.index[entity].Count * 8];
                    Buffer.BlockCopy(this.index[entity].ToArray(), 0, indexBytes, 0, this.index[entity].Count * 8);
                    // The block start is recorded before its first field, so the patched FPosIndex
                    // points at the EntityIndex field.
                    this.fPosIndex.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "EntityIndex", entity.ToString());
                    this.WriteField(50, "Size", this.index[entity].Count.ToString());
                    this.file.Write(indexBytes, 0, indexBytes.Length);
                }
                // Patching waits until every block has been appended because only now are their
                // positions known; each patch rewrites a field of the placeholder's width in
                // place.
                if (this.hdrFPosEntitySizes != -1L)
                {
                    this.file.BaseStream.Seek(this.hdrFPosEntitySizes, SeekOrigin.Begin);
                    this.WriteField(50, "FPosEntitySizes", this.fPosEntitySizes.ToString());
                    this.hdrFPosEntitySizes = -1L;
                }
                if (this.hdrFPosDuration != -1L)
                {
                    this.file.BaseStream.Seek(this.hdrFPosDuration, SeekOrigin.Begin);
                    // The duration passed here replaces the value that WriteRecordingHdr wrote
                    // from hdr.Duration.
                    this.WriteField(50, "Duration", duration.ToString());
                    this.hdrFPosDuration = -1L;
                }
                // Each entity's FPosIndex placeholder in its stream description receives the start
                // of its index block.
                for (int j = 0; j < entities.Count; j++)
                {
                    int entity = entities[j];
                    this.file.BaseStream.Seek(this.hdrFPosIndex[entity], SeekOrigin.Begin);
                    this.WriteField(50, "FPosIndex", this.fPosIndex[entity].ToString());
                }
                // Back to the end so that the next recording header or Close follows the appended
                // blocks.
                this.file.BaseStream.Seek(0L, SeekOrigin.End);
            }
        }

        public void Open(string fileName)
        {
            // FileMode.Create empties an existing file of that name. The BinaryWriter encodes char
            // arrays as UTF-8 by default, while field widths are counted in characters.
            this.file = new BinaryWriter(File.Open(fileName, FileMode.Create));
        }

        /// <summary>
        /// Analog chunk: chunk header, TimeStamp, Size in bytes, then the raw samples. typeSize
        /// must be the byte size of T; for example, 250 shorts with typeSize 2 give count 500.
        /// Buffer.BlockCopy accepts only arrays of primitive types, and this chunk adds its sample
        /// count, not 1, to EntitySizes.
        /// </summary>
        public void WriteAnalog<T>(Guid stream, int id, long timeStamp, T[] data, int typeSize) where T: struct
        {
            lock (this.writeLock)
            {
                int entity = this.recordingHdr.EntityMap[stream][id];
                int count = data.Length * typeSize;
                // The buffer is written in full, so its length must equal count. It is reallocated
                // only when the byte count changes, so equally sized blocks reuse one array.
                if (this.writeDataByteBuffer.Length != count)
                {
                    this.writeDataByteBuffer = new byte[count];
                }
                Buffer.BlockCopy(data, 0, this.writeDataByteBuffer, 0, count);
                // WriteDataHeader has to come before the chunk's own fields: it takes the chunk
                // start from the current end and links the earlier chunks to it.
                this.WriteDataHeader(entity, timeStamp);
                this.WriteField(50, "TimeStamp", timeStamp.ToString());
                this.WriteField(50, "Size", count.ToString());
                this.file.Write(this.writeDataByteBuffer, 0, this.writeDataByteBuffer.Length);
                // The count rises only after WriteDataHeader, so an entity's first chunk is seen
                // with count 0 and always gets an index entry.
                this.indexCount[entity]++;
                this.recordingHdr.EntitySizes[entity] += data.Length;
            }
        }

        /// <summary>
        /// Average chunk: mean and standard deviation blocks of equal byte length, both sized from
        /// mean. The byte copies happen before the lock is taken. The index key is the chunk number
        /// instead of a time, and From and To carry the time range.
        /// </summary>
        public void WriteAverage<T>(Guid stream, int id, long from, long to, T[] mean, T[] stddev, int samples, int typeSize) where T: struct
        {
            int length = mean.Length * typeSize;
            byte[] meanBytes = new byte[length];
            byte[] stdDevBytes = new byte[length];
            Buffer.BlockCopy(mean, 0, meanBytes, 0, length);
            Buffer.BlockCopy(stddev, 0, stdDevBytes, 0, length);
            lock (this.writeLock)
            {
                int entity = this.recordingHdr.EntityMap[stream][id];
                // indexCount is passed as the key, so the pairs hold chunk numbers such as 0, 10,
                // 20 rather than timestamps.
                this.WriteDataHeader(entity, this.indexCount[entity]);
                this.WriteField(50, "Index", this.indexCount[entity].ToString());
                this.WriteField(50, "From", from.ToString());
                this.WriteField(50, "To", to.ToString());
                this.WriteField(50, "Samples", samples.ToString());
                // An empty value writes just the name, so "Mean" and later "StdDev" appear as bare
                // markers before their Size field and bytes.
                this.WriteField(50, "Mean", "");
                this.WriteField(50, "Size", length.ToString());
                this.file.Write(meanBytes, 0, meanBytes.Length);
                this.WriteField(50, "StdDev", "");
                this.WriteField(50, "Size", length.ToString());
                this.file.Write(stdDevBytes, 0, stdDevBytes.Length);
                this.indexCount[entity]++;
                this.recordingHdr.EntitySizes[entity] += 1L;
            }
        }

        /// <summary>
        /// Event chunk: like an analog chunk with an extra Duration field. It adds 1 per event to
        /// EntitySizes.
        /// </summary>
        public void WriteEvent<T>(Guid stream, int id, long timeStamp, long duration, T[] data, int typeSize) where T: struct
        {
            lock (this.writeLock)
            {
                int entity = this.recordingHdr.EntityMap[stream][id];
                int count = data.Length * typeSize;
                if (this.writeEventByteBuffer.Length != count)
                {
                    this.writeEventByteBuffer = new byte[count];
                }
                Buffer.BlockCopy(data, 0, this.writeEventByteBuffer, 0, count);
                this.WriteDataHeader(entity, timeStamp);
                this.WriteField(50, "TimeStamp", timeStamp.ToString());
                this.WriteField(50, "Duration", duration.ToString());
                this.WriteField(50, "Size", count.ToString());
                this.file.Write(this.writeEventByteBuffer, 0, this.writeEventByteBuffer.Length);
                this.indexCount[entity]++;
                this.recordingHdr.EntitySizes[entity] += 1L;
            }
        }

        /// <summary>
        /// Must run right after Open and before any WriteRecordingHdr, which patches the
        /// FPosFirstRecordingHdr position saved here. With no saved position the seek would go to
        /// -1, which FileStream rejects.
        /// </summary>
        public void WriteFileHdr(FileHeader hdr)
        {
            lock (this.writeLock)
            {
                this.WriteField(50, "FileID", Magic);
                this.WriteField(50, "FileVersion", 14.ToString());
                this.hdrFPosFirstRecordingHdr = this.file.BaseStream.Position;
                // Placeholder that is overwritten with the first recording header's start.
                this.WriteField(50, "FPosFirstRecordingHdr", (-1L).ToString());
                this.WriteField(100, "MeaName", hdr.MeaName);
                this.WriteField(50, "MeaSN", hdr.MeaSN);
                this.WriteField(100, "MeaLayout", hdr.MeaLayout);
                // Date is the formatted text of the ticks, which follows the current culture;
                // DateTicks keeps the exact value.
                DateTime time = new DateTime(hdr.DateTicks);
                this.WriteField(50, "Date", time.ToString());
                this.WriteField(50, "DateTicks", hdr.DateTicks.ToString());
                this.WriteField(50, "ProgramName", hdr.ProgramName);
                this.WriteField(50, "ProgramVersion", hdr.ProgramVersion);
                this.WriteField(50, "Guid", hdr.Guid.ToString());
                this.WriteField(50, "TickUnit", hdr.TickUnit.Type.ToString());
                this.WriteField(50, "TickUnitExponent", hdr.TickUnit.Exponent.ToString());
                this.WriteField(fieldCommentSize, "Comment", hdr.Comment);
                this.WriteField(50, "CheckSum", hdr.CheckSum.ToString());
            }
        }

        /// <summary>
        /// Frame chunk, with the same layout as an analog chunk, but EntitySizes counts frames (1
        /// per call) rather than values.
        /// </summary>
        public void WriteFrame<T>(Guid stream, int id, long timeStamp, T[] data, int typeSize) where T: struct
        {
            lock (this.writeLock)
            {
                int entity = this.recordingHdr.EntityMap[stream][id];
                int count = data.Length * typeSize;
                if (this.writeDataByteBuffer.Length != count)
                {
                    this.writeDataByteBuffer = new byte[count];
                }
                Buffer.BlockCopy(data, 0, this.writeDataByteBuffer, 0, count);
                this.WriteDataHeader(entity, timeStamp);
                this.WriteField(50, "TimeStamp", timeStamp.ToString());
                this.WriteField(50, "Size", count.ToString());
                this.file.Write(this.writeDataByteBuffer, 0, this.writeDataByteBuffer.Length);
                this.indexCount[entity]++;
                this.recordingHdr.EntitySizes[entity] += 1L;
            }
        }

        /// <summary>
        /// Starts a new recording. It resets all per-recording state, links the new header from the
        /// previous recording or the file header, writes the header with placeholders, and
        /// registers every entity of every stream. Entity numbers must be unique across all streams
        /// of the recording, because registration uses Dictionary.Add, which throws on a duplicate.
        /// </summary>
        public void WriteRecordingHdr(RecordingHeader hdr)
        {
            lock (this.writeLock)
            {
                this.recordingHdr = hdr;
                // Clearing these keeps the chunk chains and indexes from reaching back into the
                // previous recording.
                this.fPosPrevSegmentHdr = -1L;
                this.fPosPrevChSegmentHdr.Clear();
                this.hdrFPosNextSegmentHdr = -1L;
                this.hdrFPosNextChSegmentHdr.Clear();
                this.hdrFPosIndex.Clear();
                this.fPosIndex.Clear();
                this.index.Clear();
                this.indexCount.Clear();
                this.indexInterval.Clear();
                // The header begins at the current end. The code seeks back to patch the link to
                // it and returns to the end before writing.
                this.fPosNextRecordingHdr = this.file.BaseStream.Position;
                // This is -1 only before the first recording, since it is never reset. The first
                // recording is therefore linked from the file header and each later one from the
                // recording before it.
                if (this.hdrFPosNextRecordingHdr != -1L)
                {
                    this.file.BaseStream.Seek(this.hdrFPosNextRecordingHdr, SeekOrigin.Begin);
                    this.WriteField(50, "FPosNextRecordingHdr", this.fPosNextRecordingHdr.ToString());
                    this.file.BaseStream.Seek(0L, SeekOrigin.End);
                }
                else
                {
                    this.file.BaseStream.Seek(this.hdrFPosFirstRecordingHdr, SeekOrigin.Begin);
                    this.WriteField(50, "FPosFirstRecordingHdr", this.fPosNextRecordingHdr.ToString());
                    this.file.BaseStream.Seek(0L, SeekOrigin.End);
                }
                this.WriteField(50, "RecordingID", hdr.RecordingID.ToString());
                // FPosNext here is the head of the chain of all chunks; the recording's first
                // WriteDataHeader patches it.
                this.hdrFPosNextSegmentHdr = this.file.BaseStream.Position;
                this.WriteField(50, "FPosNext", (-1L).ToString());
                this.hdrFPosNextRecordingHdr = this.file.BaseStream.Position;
                this.WriteField(50, "FPosNextRecordingHdr", (-1L).ToString());
                // FPosEntitySizes and Duration are remembered so FinishRecording can fill them in.
                this.hdrFPosEntitySizes = this.file.BaseStream.Position;
                this.WriteField(50, "FPosEntitySizes", (-1L).ToString());
                this.WriteField(50, "RecordingType", hdr.RecordingType.ToString());
                this.WriteField(50, "TimeStamp", hdr.TimeStamp.ToString());
                this.hdrFPosDuration = this.file.BaseStream.Position;
                this.WriteField(50, "Duration", hdr.Duration.ToString());
                this.WriteField(200, "Label", hdr.Label);
                // Streams is the total over the five kinds, whose descriptions then follow in a
                // fixed order: frame, analog, event, segment, timestamp.
                int streamCount = 0;
                streamCount += hdr.FrameStreams.Count;
                streamCount += hdr.AnalogStreams.Count;
                streamCount += hdr.EventStreams.Count;
                streamCount += hdr.SegmentStreams.Count;
                streamCount += hdr.TimeStampStreams.Count;
                this.WriteField(50, "Streams", streamCount.ToString());
                this.WriteRecordingHeaderFrameStreams(hdr);
                this.WriteRecordingHeaderAnalogStreams(hdr);
                this.WriteRecordingHeaderEventStreams(hdr);
                this.WriteRecordingHeaderSegmentStreams(hdr);
                this.WriteRecordingHeaderTimeStampStreams(hdr);
                // Each entity's size starts at 0; every data chunk written for it adds to it.
                foreach (int entity in this.index.Keys)
                {
                    // The loop runs over index keys, which the stream writers above have just
                    // filled, so this has to stay after them.
                    hdr.EntitySizes[entity] = 0L;
                }
                this.WriteField(fieldCommentSize, "Comment", hdr.Comment);
            }
        }

        /// <summary>
        /// Writes each analog stream's common fields, its Entities count and one block per channel.
        /// It registers each channel's entity with no previous chunk, saved FPosNextID and
        /// FPosIndex placeholders, an empty index, count 0 and interval 10.
        /// </summary>
        private void WriteRecordingHeaderAnalogStreams(RecordingHeader hdr)
        {
            foreach (Guid guid in hdr.AnalogStreams.Keys)
            {
                this.WriteField(50, "Stream", hdr.AnalogStreams[guid].Stream.ToString());
                this.WriteField(50, "DataType", hdr.AnalogStreams[guid].StreamType.ToString());
                this.WriteField(50, "SubDataType", hdr.AnalogStreams[guid].DataSubType.ToString());
                this.WriteField(200, "Label", hdr.AnalogStreams[guid].Label);
                this.WriteField(100, "SourceStream", hdr.AnalogStreams[guid].SourceStream.ToString());
                Dictionary<int, InfoChannel> items = hdr.AnalogStreams[guid].Entities.GetItems();
                this.WriteField(50, "Entities", items.Count.ToString());
                foreach (InfoChannel channel in items.Values)
                {
                    // A channel missing from EntityMap throws KeyNotFoundException here.
                    int entity = hdr.EntityMap[guid][channel.ID];
                    this.fPosPrevChSegmentHdr.Add(entity, -1L);
                    this.WriteField(50, "Entity", entity.ToString());
                    // This placeholder starts the entity's own chunk chain; the entity's first
                    // chunk patches it through UpdateFilePointer.
                    this.hdrFPosNextChSegmentHdr.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "FPosNextID", (-1L).ToString());
                    this.hdrFPosIndex.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "FPosIndex", (-1L).ToString());
                    this.WriteField(50, "ChID", channel.ID.ToString());
                    this.WriteField(50, "GroupID", channel.GroupID.ToString());
                    this.WriteField(200, "Label", channel.Label);
                    this.WriteField(50, "RawDataType", channel.RawDataType.ToString());
                    this.WriteField(50, "ADZero", channel.ADZero.ToString());
                    this.WriteField(50, "ADCBits", channel.ADCBits.ToString());
                    this.WriteField(50, "Unit", channel.Unit.Type.ToString());
                    this.WriteField(50, "Exponent", channel.Unit.Exponent.ToString());
                    this.WriteField(50, "ConversionFactor", channel.ConversionFactor.ToString());
                    this.WriteField(50, "Tick", channel.Tick.ToString());
                    this.WriteField(50, "HighPassFilterType", channel.HighPassFilterType);
                    this.WriteField(50, "HighPassFilterOrder", channel.HighPassFilterOrder.ToString());
                    this.WriteField(50, "HighPassFilterCutOffFrequency", channel.HighPassFilterCutOffFrequency.ToString());
                    this.WriteField(50, "LowPassFilterType", channel.LowPassFilterType);
                    this.WriteField(50, "LowPassFilterOrder", channel.LowPassFilterOrder.ToString());
                    this.WriteField(50, "LowPassFilterCutOffFrequency", channel.LowPassFilterCutOffFrequency.ToString());
                    this.index.Add(entity, new List<long>());
                    this.indexCount.Add(entity, 0);
                    this.indexInterval.Add(entity, 10);
                }
            }
        }

        /// <summary>
        /// Writes event streams with the same entity registration as analog ones. Each event also
        /// lists all its source channels with their full channel fields.
        /// </summary>
        private void WriteRecordingHeaderEventStreams(RecordingHeader hdr)
        {
            foreach (Guid guid in hdr.EventStreams.Keys)
            {
                this.WriteField(50, "Stream", hdr.EventStreams[guid].Stream.ToString());
                this.WriteField(50, "DataType", hdr.EventStreams[guid].StreamType.ToString());
                this.WriteField(50, "SubDataType", hdr.EventStreams[guid].DataSubType.ToString());
                this.WriteField(200, "Label", hdr.EventStreams[guid].Label);
                this.WriteField(100, "SourceStream", hdr.EventStreams[guid].SourceStream.ToString());
                Dictionary<int, InfoEvent> items = hdr.EventStreams[guid].Entities.GetItems();
                this.WriteField(50, "Entities", items.Count.ToString());
                foreach (InfoEvent infoEvent in items.Values)
                {
                    int entity = hdr.EntityMap[guid][infoEvent.ID];
                    this.fPosPrevChSegmentHdr.Add(entity, -1L);
                    this.WriteField(50, "Entity", entity.ToString());
                    this.hdrFPosNextChSegmentHdr.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "FPosNextID", (-1L).ToString());
                    this.hdrFPosIndex.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "FPosIndex", (-1L).ToString());
                    this.WriteField(50, "EventID", infoEvent.ID.ToString());
                    this.WriteField(50, "GroupID", infoEvent.GroupID.ToString());
                    this.WriteField(200, "Label", infoEvent.Label);
                    this.WriteField(50, "RawDataType", infoEvent.RawDataType.ToString());
                    this.WriteField(50, "SourceChannels", infoEvent.SourceChannels.Count.ToString());
                    foreach (int channelID in infoEvent.SourceChannels.Keys)
                    {
                        InfoChannel channel = infoEvent.SourceChannels[channelID];
                        this.WriteField(50, "ChID", channel.ID.ToString());
                        this.WriteField(50, "GroupID", channel.GroupID.ToString());
                        this.WriteField(200, "Label", channel.Label);
                        this.WriteField(50, "RawDataType", channel.RawDataType.ToString());
                        this.WriteField(50, "ADZero", channel.ADZero.ToString());
                        this.WriteField(50, "ADCBits", channel.ADCBits.ToString());
                        this.WriteField(50, "Unit", channel.Unit.Type.ToString());
                        this.WriteField(50, "Exponent", channel.Unit.Exponent.ToString());
                        this.WriteField(50, "ConversionFactor", channel.ConversionFactor.ToString());
                        this.WriteField(50, "Tick", channel.Tick.ToString());
                        this.WriteField(50, "HighPassFilterType", channel.HighPassFilterType);
                        this.WriteField(50, "HighPassFilterOrder", channel.HighPassFilterOrder.ToString());
                        this.WriteField(50, "HighPassFilterCutOffFrequency", channel.HighPassFilterCutOffFrequency.ToString());
                        this.WriteField(50, "LowPassFilterType", channel.LowPassFilterType);
                        this.WriteField(50, "LowPassFilterOrder", channel.LowPassFilterOrder.ToString());
                        this.WriteField(50, "LowPassFilterCutOffFrequency", channel.LowPassFilterCutOffFrequency.ToString());
                    }
                    this.index.Add(entity, new List<long>());
                    this.indexCount.Add(entity, 0);
                    this.indexInterval.Add(entity, 10);
                }
            }
        }

        /// <summary>
        /// Writes frame streams. Registration matches the other kinds except that frames are
        /// indexed every 100 chunks.
        /// </summary>
        private void WriteRecordingHeaderFrameStreams(RecordingHeader hdr)
        {
            foreach (Guid guid in hdr.FrameStreams.Keys)
            {
                this.WriteField(50, "Stream", hdr.FrameStreams[guid].Stream.ToString());
                this.WriteField(50, "DataType", hdr.FrameStreams[guid].StreamType.ToString());
                this.WriteField(50, "SubDataType", hdr.FrameStreams[guid].DataSubType.ToString());
                this.WriteField(200, "Label", hdr.FrameStreams[guid].Label);
                this.WriteField(100, "SourceStream", hdr.FrameStreams[guid].SourceStream.ToString());
                Dictionary<int, InfoFrame> items = hdr.FrameStreams[guid].Entities.GetItems();
                this.WriteField(50, "Entities", items.Count.ToString());
                foreach (InfoFrame frame in items.Values)
                {
                    int entity = hdr.EntityMap[guid][frame.ID];
                    this.fPosPrevChSegmentHdr.Add(entity, -1L);
                    this.WriteField(50, "Entity", entity.ToString());
                    this.hdrFPosNextChSegmentHdr.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "FPosNextID", (-1L).ToString());
                    this.hdrFPosIndex.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "FPosIndex", (-1L).ToString());
                    this.WriteField(50, "ReferenceLeft", frame.ReferenceFrame.Left.ToString());
                    this.WriteField(50, "ReferenceTop", frame.ReferenceFrame.Top.ToString());
                    this.WriteField(50, "ReferenceRight", frame.ReferenceFrame.Right.ToString());
                    this.WriteField(50, "ReferenceBottom", frame.ReferenceFrame.Bottom.ToString());
                    this.WriteField(50, "FrameID", frame.ID.ToString());
                    this.WriteField(50, "GroupID", frame.GroupID.ToString());
                    this.WriteField(200, "Label", frame.Label);
                    this.WriteField(50, "Left", frame.Frame.Left.ToString());
                    this.WriteField(50, "Top", frame.Frame.Top.ToString());
                    this.WriteField(50, "Right", frame.Frame.Right.ToString());
                    this.WriteField(50, "Bottom", frame.Frame.Bottom.ToString());
                    this.WriteField(50, "RawDataType", frame.RawDataType.ToString());
                    this.WriteField(50, "ADZero", frame.ADZero.ToString());
                    this.WriteField(50, "ADCBits", frame.ADCBits.ToString());
                    this.WriteField(50, "Unit", frame.Unit.Type.ToString());
                    this.WriteField(50, "Exponent", frame.Unit.Exponent.ToString());
                    List<Location> selectedSensors = frame.GetSelectedSensors();
                    // The count field is followed by all factors of the rectangle in a single
                    // variable-length field.
                    this.WriteField(50, "ConversionFactors", selectedSensors.Count.ToString());
                    string conversionFactors = "";
                    // Bounds are inclusive, and the outer loop runs over columns. Left=0, Right=1,
                    // Top=0, Bottom=1 gives the order (0,0), (0,1), (1,0), (1,1), which a reader
                    // must follow.
                    for (int i = frame.Frame.Left; i <= frame.Frame.Right; i++)
                    {
                        for (int j = frame.Frame.Top; j <= frame.Frame.Bottom; j++)
                        {
                            conversionFactors = conversionFactors + frame.GetSensorConversionFactor(i, j) + " ";
                        }
                    }
                    // Drops the separator added after the last factor.
                    conversionFactors = conversionFactors.TrimEnd(new char[] { ' ' });
                    // Written with a length prefix, since the factor list has no fixed width.
                    this.WriteField(conversionFactors);
                    this.WriteField(50, "Tick", frame.Tick.ToString());
                    this.WriteField(50, "HighPassFilterType", frame.HighPassFilterType);
                    this.WriteField(50, "HighPassFilterOrder", frame.HighPassFilterOrder.ToString());
                    this.WriteField(50, "HighPassFilterCutOffFrequency", frame.HighPassFilterCutOffFrequency.ToString());
                    this.WriteField(50, "LowPassFilterType", frame.LowPassFilterType);
                    this.WriteField(50, "LowPassFilterOrder", frame.LowPassFilterOrder.ToString());
                    this.WriteField(50, "LowPassFilterCutOffFrequency", frame.LowPassFilterCutOffFrequency.ToString());
                    this.index.Add(entity, new List<long>());
                    this.indexCount.Add(entity, 0);
                    this.indexInterval.Add(entity, 100);
                }
            }
        }

        /// <summary>
        /// Writes segment streams: type, pre- and post-interval, then the source channels, with the
        /// same entity registration and interval 10.
        /// </summary>
        private void WriteRecordingHeaderSegmentStreams(RecordingHeader hdr)
        {
            foreach (Guid guid in hdr.SegmentStreams.Keys)
            {
                this.WriteField(50, "Stream", hdr.SegmentStreams[guid].Stream.ToString());
                this.WriteField(50, "DataType", hdr.SegmentStreams[guid].StreamType.ToString());
                this.WriteField(50, "SubDataType", hdr.SegmentStreams[guid].DataSubType.ToString());
                this.WriteField(200, "Label", hdr.SegmentStreams[guid].Label);
                this.WriteField(100, "SourceStream", hdr.SegmentStreams[guid].SourceStream.ToString());
                Dictionary<int, InfoSegment> items = hdr.SegmentStreams[guid].Entities.GetItems();
                this.WriteField(50, "Entities", items.Count.ToString());
                foreach (InfoSegment segment in items.Values)
                {
                    int entity = hdr.EntityMap[guid][segment.ID];
                    this.fPosPrevChSegmentHdr.Add(entity, -1L);
                    this.WriteField(50, "Entity", entity.ToString());
                    this.hdrFPosNextChSegmentHdr.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "FPosNextID", (-1L).ToString());
                    this.hdrFPosIndex.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "FPosIndex", (-1L).ToString());
                    this.WriteField(50, "SegmentID", segment.ID.ToString());
                    this.WriteField(50, "GroupID", segment.GroupID.ToString());
                    this.WriteField(50, "SegmentType", segment.SegmentType.ToString());
                    this.WriteField(200, "Label", segment.Label);
                    this.WriteField(50, "PreInterval", segment.PreInterval.ToString());
                    this.WriteField(50, "PostInterval", segment.PostInterval.ToString());
                    this.WriteField(50, "SourceChannels", segment.SourceChannels.Count.ToString());
                    foreach (int channelID in segment.SourceChannels.Keys)
                    {
                        InfoChannel channel = segment.SourceChannels[channelID];
                        this.WriteField(50, "ChID", channel.ID.ToString());
                        this.WriteField(50, "GroupID", channel.GroupID.ToString());
                        this.WriteField(200, "Label", channel.Label);
                        this.WriteField(50, "RawDataType", channel.RawDataType.ToString());
                        this.WriteField(50, "ADZero", channel.ADZero.ToString());
                        this.WriteField(50, "ADCBits", channel.ADCBits.ToString());
                        this.WriteField(50, "Unit", channel.Unit.Type.ToString());
                        this.WriteField(50, "Exponent", channel.Unit.Exponent.ToString());
                        this.WriteField(50, "ConversionFactor", channel.ConversionFactor.ToString());
                        this.WriteField(50, "Tick", channel.Tick.ToString());
                        this.WriteField(50, "HighPassFilterType", channel.HighPassFilterType);
                        this.WriteField(50, "HighPassFilterOrder", channel.HighPassFilterOrder.ToString());
                        this.WriteField(50, "HighPassFilterCutOffFrequency", channel.HighPassFilterCutOffFrequency.ToString());
                        this.WriteField(50, "LowPassFilterType", channel.LowPassFilterType);
                        this.WriteField(50, "LowPassFilterOrder", channel.LowPassFilterOrder.ToString());
                        this.WriteField(50, "LowPassFilterCutOffFrequency", channel.LowPassFilterCutOffFrequency.ToString());
                    }
                    this.index.Add(entity, new List<long>());
                    this.indexCount.Add(entity, 0);
                    this.indexInterval.Add(entity, 10);
                }
            }
        }

        /// <summary>
        /// Writes timestamp streams. Here the unit fields are named UnitType and UnitExponent
        /// rather than Unit and Exponent.
        /// </summary>
        private void WriteRecordingHeaderTimeStampStreams(RecordingHeader hdr)
        {
            foreach (Guid guid in hdr.TimeStampStreams.Keys)
            {
                this.WriteField(50, "Stream", hdr.TimeStampStreams[guid].Stream.ToString());
                this.WriteField(50, "DataType", hdr.TimeStampStreams[guid].StreamType.ToString());
                this.WriteField(50, "SubDataType", hdr.TimeStampStreams[guid].DataSubType.ToString());
                this.WriteField(200, "Label", hdr.TimeStampStreams[guid].Label);
                this.WriteField(100, "SourceStream", hdr.TimeStampStreams[guid].SourceStream.ToString());
                Dictionary<int, InfoTimeStamp> items = hdr.TimeStampStreams[guid].Entities.GetItems();
                this.WriteField(50, "Entities", items.Count.ToString());
                foreach (InfoTimeStamp stamp in items.Values)
                {
                    int entity = hdr.EntityMap[guid][stamp.ID];
                    this.fPosPrevChSegmentHdr.Add(entity, -1L);
                    this.WriteField(50, "Entity", entity.ToString());
                    this.hdrFPosNextChSegmentHdr.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "FPosNextID", (-1L).ToString());
                    this.hdrFPosIndex.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "FPosIndex", (-1L).ToString());
                    this.WriteField(50, "TimeStampID", stamp.ID.ToString());
                    this.WriteField(50, "GroupID", stamp.GroupID.ToString());
                    this.WriteField(200, "Label", stamp.Label);
                    this.WriteField(50, "UnitType", stamp.Unit.Type.ToString());
                    this.WriteField(50, "UnitExponent", stamp.Unit.Exponent.ToString());
                    this.WriteField(50, "SourceChannels", stamp.SourceChannels.Count.ToString());
                    foreach (int channelID in stamp.SourceChannels.Keys)
                    {
                        InfoChannel channel = stamp.SourceChannels[channelID];
                        this.WriteField(50, "ChID", channel.ID.ToString());
                        this.WriteField(50, "GroupID", channel.GroupID.ToString());
                        this.WriteField(200, "Label", channel.Label);
                        this.WriteField(50, "RawDataType", channel.RawDataType.ToString());
                        this.WriteField(50, "ADZero", channel.ADZero.ToString());
                        this.WriteField(50, "ADCBits", channel.ADCBits.ToString());
                        this.WriteField(50, "Unit", channel.Unit.Type.ToString());
                        this.WriteField(50, "Exponent", channel.Unit.Exponent.ToString());
                        this.WriteField(50, "ConversionFactor", channel.ConversionFactor.ToString());
                        this.WriteField(50, "Tick", channel.Tick.ToString());
                        this.WriteField(50, "HighPassFilterType", channel.HighPassFilterType);
                        this.WriteField(50, "HighPassFilterOrder", channel.HighPassFilterOrder.ToString());
                        this.WriteField(50, "HighPassFilterCutOffFrequency", channel.HighPassFilterCutOffFrequency.ToString());
                        this.WriteField(50, "LowPassFilterType", channel.LowPassFilterType);
                        this.WriteField(50, "LowPassFilterOrder", channel.LowPassFilterOrder.ToString());
                        this.WriteField(50, "LowPassFilterCutOffFrequency", channel.LowPassFilterCutOffFrequency.ToString());
                    }
                    this.index.Add(entity, new List<long>());
                    this.indexCount.Add(entity, 0);
                    this.indexInterval.Add(entity, 10);
                }
            }
        }

        /// <summary>
        /// Segment chunk: one block per source entity, all assumed to be the same length, with Size
        /// taken from the first array only. For example, 3 sources of 64 floats with typeSize 4
        /// give Size=256, SourceEntities=3 and three SourceEntity fields each followed by 256
        /// bytes. An empty dictionary writes Size=0 and SourceEntities=0 and no blocks.
        /// </summary>
        public void WriteSegment<T>(Guid stream, int id, long timeStamp, Dictionary<int, T[]> data, int typeSize) where T: struct
        {
            lock (this.writeLock)
            {
                int entity = this.recordingHdr.EntityMap[stream][id];
                int count = 0;
                // Only the first entry is read, to size the buffer; the loop then breaks.
                foreach (KeyValuePair<int, T[]> first in data)
                {
                    count = first.Value.Length * typeSize;
                    if (this.writeSegmentByteBuffer.Length != count)
                    {
                        this.writeSegmentByteBuffer = new byte[count];
                    }
                    break;
                }
                this.WriteDataHeader(entity, timeStamp);
                this.WriteField(50, "TimeStamp", timeStamp.ToString());
                this.WriteField(50, "Size", count.ToString());
                this.WriteField(50, "SourceEntities", data.Count.ToString());
                foreach (KeyValuePair<int, T[]> source in data)
                {
                    // Each source reuses the same buffer, and count bytes are copied from each
                    // array.
                    Buffer.BlockCopy(source.Value, 0, this.writeSegmentByteBuffer, 0, count);
                    this.WriteField(50, "SourceEntity", source.Key.ToString());
                    this.file.Write(this.writeSegmentByteBuffer, 0, this.writeSegmentByteBuffer.Length);
                }
                this.indexCount[entity]++;
                this.recordingHdr.EntitySizes[entity] += 1L;
            }
        }

        /// <summary>
        /// Timestamp chunk: the stamps are stored as 8-byte longs and indexed by from. EntitySizes
        /// grows by the number of stamps; for example, 12 stamps give Size=96.
        /// </summary>
        public void WriteTimeStamp(Guid stream, int id, long from, long to, long[] data)
        {
            lock (this.writeLock)
            {
                int entity = this.recordingHdr.EntityMap[stream][id];
                int count = data.Length * 8;
                if (this.writeTimeStampByteBuffer.Length != count)
                {
                    this.writeTimeStampByteBuffer = new byte[count];
                }
                Buffer.BlockCopy(data, 0, this.writeTimeStampByteBuffer, 0, count);
                this.WriteDataHeader(entity, from);
                this.WriteField(50, "From", from.ToString());
                this.WriteField(50, "To", to.ToString());
                this.WriteField(50, "Size", count.ToString());
                this.file.Write(this.writeTimeStampByteBuffer, 0, this.writeTimeStampByteBuffer.Length);
                this.indexCount[entity]++;
                this.recordingHdr.EntitySizes[entity] += data.Length;
            }
        }

        /// <summary>
        /// Writes the start of every chunk. It records the chunk start, maybe adds an index pair,
        /// patches the forward links that point here, writes the back links, and leaves fresh
        /// forward placeholders. Example with interval 10: entity 3's first chunk at 5000 gets the
        /// index pair (time, 5000), the recording's FPosNext and entity 3's FPosNextID become 5000,
        /// and both back links are -1. If another entity's chunk follows at 5200 and entity 3's
        /// next chunk at 5400, that chunk gets FPosPrev 5200 and FPosPrevID 5000.
        /// </summary>
        private void WriteDataHeader(int entity, long timeStamp)
        {
            this.fPosDataChunkHdr = this.file.BaseStream.Position;
            // With interval 10, counts 0, 10, 20 and so on are indexed; the caller raises the
            // count after this call.
            if (this.indexCount[entity] % this.indexInterval[entity] == 0)
            {
                this.index[entity].Add(timeStamp);
                this.index[entity].Add(this.fPosDataChunkHdr);
            }
            // Must run before the placeholder positions below are replaced. It ends at the file's
            // end, which is the chunk start recorded above.
            this.UpdateFilePointer(entity, this.fPosDataChunkHdr);
            this.WriteField(50, "Entity", entity.ToString());
            this.WriteField(50, "FPosPrev", this.fPosPrevSegmentHdr.ToString());
            // Each old value is written before it is replaced, so FPosPrev and FPosPrevID point at
            // the earlier chunks while the saved values now name this one.
            this.fPosPrevSegmentHdr = this.fPosDataChunkHdr;
            this.WriteField(50, "FPosPrevID", this.fPosPrevChSegmentHdr[entity].ToString());
            this.fPosPrevChSegmentHdr[entity] = this.fPosPrevSegmentHdr;
            // The positions of the fresh FPosNext and FPosNextID placeholders are saved so the
            // next chunk overall, and the next chunk of this entity, can patch them.
            this.hdrFPosNextSegmentHdr = this.file.BaseStream.Position;
            this.WriteField(50, "FPosNext", (-1L).ToString());
            this.hdrFPosNextChSegmentHdr[entity] = this.file.BaseStream.Position;
            this.WriteField(50, "FPosNextID", (-1L).ToString());
        }

        /// <summary>
        /// Writes one fixed-width field, which is exactly size characters when the text fits in
        /// size minus the line-ending length. An empty value writes the bare name, and a null value
        /// throws at value.Length. A value that is too long is cut: size 50, name "Label" and 60
        /// characters give 60+5+3=68≥50, so 42 characters are kept and the field text is 48
        /// characters before padding. Back-patching depends on this fixed width.
        /// </summary>
        private void WriteField(int size, string name, string value)
        {
            string field = "";
            if (value.Length == 0)
            {
                field = name;
            }
            else if ((value.Length + name.Length) + 3 >= size)
            {
                field = name + "=" + value.Substring(0, (size - name.Length) - 3);
            }
            else
            {
                field = name + "=" + value;
            }
            // PadRight only adds spaces and never cuts, so a field longer than the target is
            // written longer.
            string line = field.PadRight(size - base.eol.Length, ' ');
            line = line + base.eol;
            this.file.Write(line.ToCharArray());
        }

        /// <summary>
        /// Variable-length field: a FieldSize field gives the character length of the line
        /// including the line ending, then the line follows unpadded. For example, "1 2" gives 3
        /// plus the line-ending length.
        /// </summary>
        private void WriteField(string value)
        {
            string line = value + base.eol;
            this.WriteField(50, "FieldSize", line.Length.ToString());
            this.file.Write(line.ToCharArray());
        }

        /// <summary>
        /// Patches both forward links to a new chunk: the latest FPosNext of the recording, which
        /// is the header's or the last chunk's, and this entity's latest FPosNextID. It then
        /// returns to the end so the chunk is appended there.
        /// </summary>
        private void UpdateFilePointer(int entity, long newSegmentPosition)
        {
            this.file.BaseStream.Seek(this.hdrFPosNextSegmentHdr, SeekOrigin.Begin);
            this.WriteField(50, "FPosNext", newSegmentPosition.ToString());
            this.file.BaseStream.Seek(this.hdrFPosNextChSegmentHdr[entity], SeekOrigin.Begin);
            this.WriteField(50, "FPosNextID", newSegmentPosition.ToString());
            this.file.BaseStream.Seek(0L, SeekOrigin.End);
        }
    }
}
