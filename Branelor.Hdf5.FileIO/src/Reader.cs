/*
 * Loads an HDF5 recording into the File model and then serves typed reads from it. Open takes the
 * access lock and checks the file identifier. It reads the file metadata, and the lab book for
 * data files, then walks the groups recursively. Acquisition, sensor, channel, event, spike and
 * segment groups become stream objects whose DataIO readers keep opened datasets; groups of other
 * types go to CustomData. The async Read methods later look streams up by Guid in File.Acquisition
 * and run the DataIO read on a worker task under the same lock, so reads, Open and Close are
 * serialized unless AllowParallelAccess is true.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Branelor.Hdf5.FileIO.Helpers;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;
using Branelor.DataStream;
using Branelor.DataTypes;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// Works on the h5File field and AccessLock inherited from BaseH5IO. File holds the decoded
    /// model that every read method indexes into.
    /// </summary>
    public class Reader : BaseH5IO, IDisposable
    {

        #region Events
        public event Action<FrameDataEventArgs> EvtFrameData;
        public event Action<ChannelDataEventArgs<int>> EvtAuxiliaryData;

        /// <summary>
        /// Immutable once built: every property has a private setter and is assigned only by the
        /// constructor.
        /// </summary>
        public class FrameDataEventArgs
        {
            public Guid Stream { get; private set; }
            public long TimeStamp { get; private set; }
            public Dictionary<int, DataBlock<short>> DataPacket { get; private set; }
            

            public FrameDataEventArgs(Guid stream, long timeStamp, Dictionary<int, DataBlock<short>> dataPacket)
            {
                Stream = stream;             
                TimeStamp = timeStamp;
                DataPacket = dataPacket;
            }
        }

        /// <summary>
        /// Generic over a struct sample type; like FrameDataEventArgs, its values are fixed by the
        /// constructor.
        /// </summary>
        public class ChannelDataEventArgs<T> where T : struct
        {
            public Guid Stream { get; private set; }
            public long TimeStamp { get; private set; }
            public RawDataPacket<T> DataPacket { get; private set; }

            public ChannelDataEventArgs(Guid stream, long timeStamp, RawDataPacket<T> dataPacket)
            {
                Stream = stream;
                TimeStamp = timeStamp;
                DataPacket = dataPacket;
            }
        }

        #endregion

        /// <summary>
        /// When true, Open, Close and every read skip AccessLock entirely, so calls may overlap on
        /// the same h5File. When false, each of them holds the lock for its whole duration.
        /// </summary>
        public bool AllowParallelAccess { get; set; } = false;

        System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
        List<Guid> selectedStreams = new List<Guid>();

        /// <summary>
        /// Creates an empty File model that Open fills. The same instance is reused by each later
        /// Open on this reader.
        /// </summary>
        public Reader() : base()
        {
            File = new BranelorHdfFile();
        }

        /// <summary>
        /// Assigns the h5File field that Open, CloseImport and GetAcquisitionTargetPath also use,
        /// and hands the same instance to the caller. No lock is taken and no identifier check is
        /// made.
        /// </summary>
        public Hdf5File OpenImport(string fileName)
        {
            h5File = new Hdf5File(fileName);
            return h5File;
        }
        /// <summary>
        /// Closes and then disposes whatever h5File currently holds, whether OpenImport or Open
        /// assigned it. Does nothing when no file was ever assigned.
        /// </summary>
        public void CloseImport()
        {
            if (h5File != null)
            {
                h5File.Close();
                h5File.Dispose();
            }
        }

        #region Open & Close


        /// <summary>
        /// Trys to read the data from the given file into the File instance
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [HandleProcessCorruptedStateExceptions]
        public bool Open(string fileName)
        {
            // The lock is taken before any previous file is closed, so closing and reloading form
            // one step that no read can interleave with.
            if (!AllowParallelAccess)
                AccessLock.Lock();

            // Passes false because the lock, when it is used, is already held here; with true,
            // CloseInternal would try to lock a second time.
            CloseInternal(false);
            try
            {
                h5File = new Hdf5File(fileName);
                // A file without the identifier is closed and Open returns false. IsOpen and
                // FileID are not set on this path.
                if (h5File.HasBranelorIdentifier())
                {
                    File.IsOpen = true;
                    File.FileID = h5File.BranelorID;



                    // File metadata is read for every accepted file, before any group is visited.
                    File.Meta.Read(h5File);

                    // Only files whose identifier type equals DataFileTypeID have their lab book
                    // read; other file types skip it.
                    if (h5File.BranelorID.TypeID == DataFileTypeID)
                    {
                        File.LabBook.Read(h5File);
                    }

                    // Top-level groups are visited in collection order, and each gets the file's
                    // InstanceID as parent. Stream groups met here are added to whatever
                    // File.Acquisition holds at that moment.
                    foreach (var group in h5File.Groups)
                    {
                        RetrieveGroup(group, File.FileID.InstanceID);
                    }

                    return true;
                }
                else
                {
                    h5File.Close();
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any exception while loading ends here and leads to the false return after the
                // finally block. This includes an unknown subtype string, a missing meta record or
                // a duplicate ID from the readers below. The HandleProcessCorruptedStateExceptions
                // attribute also lets corrupted-state exceptions reach this catch on .NET
                // Framework.
                h5File?.Close();
            }
            finally
            {
                // Released in finally so the lock is freed on both return paths and on the
                // exception path.
                if (!AllowParallelAccess)
                    AccessLock.Release();
            }

            return false;
        }

        /// <summary>
        /// Public entry point: unlike the call inside Open, it takes the lock itself when parallel
        /// access is off.
        /// </summary>
        public void Close()
        {
            CloseInternal(true);
        }

        private void CloseInternal(bool useLocking)
        {
            // The non-short-circuit & gives the same result as && here because both operands are
            // plain bools.
            if (!AllowParallelAccess & useLocking)
                AccessLock.Lock();

            try
            {
                // base.Close releases the file state held by the base class. Any exception it
                // throws is discarded, so neither Close nor Open reports a failure from closing.
                base.Close();
            }
            catch (Exception e)
            {
            }
            finally
            {
                if (!AllowParallelAccess & useLocking)
                    AccessLock.Release();
            }

        }


        #endregion

        #region Data Storage Methods

        /// <summary>
        /// Reads the group's Identifier and dispatches on its TypeID. Only an acquisition group
        /// recurses into its children, so stream groups are found directly beneath an acquisition
        /// group or at the top level. Each stream is stored under its group's InstanceID. A
        /// repeated ID makes Dictionary.Add throw, which Open turns into a false return.
        /// </summary>
        private void RetrieveGroup(Hdf5Group group, Guid parentGuid)
        {
            var entity = new Identifier();
            entity.Read(group);

            bool descendFurther = false;

            if (entity.TypeID == TypeIDAcquisition)
            {
                // Each acquisition group replaces File.Acquisition, so through File only the
                // streams under the last one visited remain reachable.
                File.Acquisition = new Acquisition();
                File.Acquisition.Meta.Read(group);
                descendFurther = true;
            }
            else if (entity.TypeID == TypeIDSensorStream)
            {

                // The stream branches below rely on File.Acquisition already being assigned by an
                // acquisition group visited earlier.
                var sensorStream = RetrieveSensorStream(group);
                File.Acquisition.SensorData.Add(entity.InstanceID, sensorStream);

            }
            else if (entity.TypeID == TypeIDChannelStream)
            {
                var channelStream = RetrieveChannelStream(group);
                File.Acquisition.ChannelData.Add(entity.InstanceID, channelStream);

            }
            else if (entity.TypeID == TypeIDEventStream)
            {
                var eventStream = RetrieveEventStream(group);
                File.Acquisition.EventData.Add(entity.InstanceID, eventStream);
            }
            else if (entity.TypeID == TypeIDSpikeStream)
            {
                var spikeStream = RetrieveSpikeStream(group);
                File.Acquisition.SpikeData.Add(entity.InstanceID, spikeStream);

            }
            else if (entity.TypeID == TypeIDSegmentStream)
            {
                // Segment streams add themselves inside RetrieveSegmentData, while the other
                // branches add the returned stream here.
                RetrieveSegmentData(group);
            }
            else
            {
                // Groups of an unrecognised type are kept raw, keyed by their InstanceID, and
                // their children are not visited.
                File.CustomData.Add(entity.InstanceID, group);

            }


            // Children receive this entity's InstanceID as their parent Guid.
            if (descendFurther)
            {
                for (int i = 0; i < group.Groups.Count; i++)
                {
                    var child = group.Groups[i];
                    RetrieveGroup(child, entity.InstanceID);
                }
            }
        }

        private Guid RetrieveSourceInfo(Hdf5Group group)
        {
            return Guid.Empty;
        }

        /// <summary>
        /// Collects InfoFrame records from every dataset tagged as sensor meta into one dictionary
        /// keyed by info.ID. Each dataset is read as raw bytes and cut into fixed records of
        /// DataType.Size bytes, one per row of the first dimension. For example, with size 48 and 3
        /// rows the records start at offsets 0, 48 and 96. A repeated ID in any record or dataset
        /// makes Add throw.
        /// </summary>
        private Dictionary<int, InfoFrame> ReadSensorDataMeta(Hdf5Group group)
        {
            Dictionary<int, InfoFrame> sourceInfo = new Dictionary<int, InfoFrame>();

            for (int i = 0; i < group.Datasets.Count; i++)
            {
                Hdf5Dataset dataset = group.Datasets[i];

                Identifier datasetEntity = new Identifier();
                datasetEntity.Read(dataset);
                if (datasetEntity.TypeID == TypeIDSensorEntityMeta)
                {
                    dataset.Open();
                    DatasetPacket<byte> data = dataset.ReadByteArray();
                    int position = 0;
                    int size = dataset.DataType.Size;
                    // One buffer serves every record, and each BlockCopy overwrites all of it
                    // before it is decoded.
                    byte[] buffer = new byte[size];
                    // The stored Version is passed to ToObject so each record is decoded by the
                    // layout it was written with.
                    int version = (int)dataset.Attributes["Version"].Value;
                    for (ulong idx = 0; idx < data.Dims[0]; idx++)
                    {
                        Buffer.BlockCopy(data.Data, position, buffer, 0, size);
                        InfoFrame info = new InfoFrame();
                        info.ToObject(buffer, version);
                        sourceInfo.Add(info.ID, info);
                        position += size;
                    }
                }
            }

            return sourceInfo;

        }

        /// <summary>
        /// Builds a SensorStream from the group's subtype. It then registers a DataIOArray for each
        /// sensor-data dataset, under RegionID first and DataChunkID second. ReadSensorDataAsync
        /// indexes this two-level lookup with its entityID and datasetID.
        /// </summary>
        private SensorStream RetrieveSensorStream(Hdf5Group group)
        {


            // Enum.Parse accepts the stored member name or a numeric string. A value matching no
            // member of enFrameSubType throws ArgumentException.
            SensorStream stream = new SensorStream((enFrameSubType)Enum.Parse(typeof(enFrameSubType), (string)group.Attributes[StreamSubType].Value));

            
            // Meta is read in its own pass first, so every data dataset finds its region's
            // InfoFrame whatever the dataset order.
            Dictionary<int, InfoFrame> sourceInfo = ReadSensorDataMeta(group);
            


            for (int i = 0; i < group.Datasets.Count; i++)
            {
                Hdf5Dataset dataset = group.Datasets[i];
                Identifier datasetEntity = new Identifier();
                datasetEntity.Read(dataset);
                if (datasetEntity.TypeID == TypeIDSensorEntityData)
                {
                    int sourceID = (int)dataset.Attributes["RegionID"].Value;
                    int dataPartID = (int)dataset.Attributes["DataChunkID"].Value;

                    // The dataset is opened and kept by the DataIOArray so that later reads can go
                    // to it directly.
                    dataset.Open();                    

                    // A RegionID with no matching meta record throws KeyNotFoundException here.
                    DataIOArray dataIO = new DataIOArray(sourceInfo[sourceID]);
                    dataIO.SetDataset(dataset);

                    // The inner dictionary is created with the first chunk of a region. A repeated
                    // DataChunkID within one region throws on Add.
                    if (!stream.DataIO.ContainsKey(sourceID))
                        stream.DataIO.Add(sourceID, new Dictionary<int, DataIOArray>());

                    stream.DataIO[sourceID].Add(dataPartID, dataIO);
                }
            }

            return stream;
        }

        /// <summary>
        /// Uses the same fixed-size record scan as ReadSensorDataMeta, applied to channel meta
        /// datasets and decoded into InfoChannel.
        /// </summary>
        private Dictionary<int, InfoChannel> ReadChannelMeta(Hdf5Group group)
        {
            Dictionary<int, InfoChannel> sourceInfo = new Dictionary<int, InfoChannel>();

            for (int i = 0; i < group.Datasets.Count; i++)
            {
                Hdf5Dataset dataset = group.Datasets[i];

                Identifier datasetEntity = new Identifier();
                datasetEntity.Read(dataset);
                if (datasetEntity.TypeID == TypeIDChannelEntityMeta)
                {
                    dataset.Open();
                    DatasetPacket<byte> data = dataset.ReadByteArray();
                    int position = 0;
                    int size = dataset.DataType.Size;
                    byte[] buffer = new byte[size];
                    int version = (int)dataset.Attributes["Version"].Value;
                    for (ulong idx = 0; idx < data.Dims[0]; idx++)
                    {
                        Buffer.BlockCopy(data.Data, position, buffer, 0, size);
                        InfoChannel info = new InfoChannel();
                        info.ToObject(buffer, version);
                        sourceInfo.Add(info.ID, info);
                        position += size;
                    }
                }
            }

            return sourceInfo;
        }

        /// <summary>
        /// Channel chunks are not split by region. Each chunk gets its own DataIOChannels holding
        /// the full channel dictionary, stored by DataChunkID, which is the datasetID that
        /// ReadChannelDataAsync looks up.
        /// </summary>
        private ChannelStream RetrieveChannelStream(Hdf5Group group)
        {

            ChannelStream stream = new ChannelStream( (enAnalogSubType)Enum.Parse(typeof(enAnalogSubType), (string) group.Attributes[StreamSubType].Value) );




            var sourceInfo = ReadChannelMeta(group);



            for (int i = 0; i < group.Datasets.Count; i++)
            {
                var dataset = group.Datasets[i];
                var datasetEntity = new Identifier();
                datasetEntity.Read(dataset);
                if (datasetEntity.TypeID == TypeIDChannelEntityData)
                {
                    int dataPartID = (int)dataset.Attributes["DataChunkID"].Value;

                    dataset.Open();                    

                    var dataIO = new DataIOChannels(sourceInfo);
                    dataIO.SetDataset(dataset);

                    // Two data datasets with the same DataChunkID make this Add throw.
                    stream.DataIO.Add(dataPartID, dataIO);
                }
            }

            return stream;
        }

        /// <summary>
        /// Same record scan as the other meta readers, decoded into InfoEvent and keyed by its ID.
        /// </summary>
        private Dictionary<int, InfoEvent> ReadEventMeta(Hdf5Group group)
        {
            Dictionary<int, InfoEvent> sourceInfo = new Dictionary<int, InfoEvent>();

            for (int i = 0; i < group.Datasets.Count; i++)
            {
                Hdf5Dataset dataset = group.Datasets[i];

                Identifier datasetEntity = new Identifier();
                datasetEntity.Read(dataset);
                if (datasetEntity.TypeID == TypeIDEventEntityMeta)
                {
                    dataset.Open();
                    DatasetPacket<byte> data = dataset.ReadByteArray();
                    int position = 0;
                    int size = dataset.DataType.Size;
                    byte[] buffer = new byte[size];
                    int version = (int)dataset.Attributes["Version"].Value;
                    for (ulong idx = 0; idx < data.Dims[0]; idx++)
                    {
                        Buffer.BlockCopy(data.Data, position, buffer, 0, size);
                        InfoEvent info = new InfoEvent();
                        info.ToObject(buffer, version);
                        sourceInfo.Add(info.ID, info);
                        position += size;
                    }
                }
            }

            return sourceInfo;

        }

        /// <summary>
        /// An event stream holds a single DataIO. Each event-data dataset found replaces it, so
        /// with several such datasets the last in collection order is the one read.
        /// </summary>
        private EventStream RetrieveEventStream(Hdf5Group group)
        {
            EventStream stream = new EventStream((enEventSubType)Enum.Parse(typeof(enEventSubType), (string)group.Attributes[StreamSubType].Value));



            // The whole event meta dictionary goes to the reader, not one record per dataset.
            var sourceInfo = ReadEventMeta(group);



            for (int i = 0; i < group.Datasets.Count; i++)
            {
                var dataset = group.Datasets[i];

                var datasetEntity = new Identifier();
                datasetEntity.Read(dataset);
                if (datasetEntity.TypeID == TypeIDEventEntityData)
                {
                    dataset.Open();                    
                    stream.DataIO = new DataIOEvent(sourceInfo);
                    stream.DataIO.SetDataset(dataset);
                }
            }

            return stream;
        }

        /// <summary>
        /// Same record scan as the other meta readers, decoded into InfoSpike and keyed by its ID.
        /// </summary>
        private Dictionary<int, InfoSpike> ReadSpikeMeta(Hdf5Group group)
        {
            Dictionary<int, InfoSpike> sourceInfo = new Dictionary<int, InfoSpike>();

            for (int i = 0; i < group.Datasets.Count; i++)
            {
                Hdf5Dataset dataset = group.Datasets[i];

                Identifier datasetEntity = new Identifier();
                datasetEntity.Read(dataset);
                if (datasetEntity.TypeID == TypeIDSpikeEntityMeta)
                {
                    dataset.Open();
                    DatasetPacket<byte> data = dataset.ReadByteArray();
                    int position = 0;
                    int size = dataset.DataType.Size;
                    byte[] buffer = new byte[size];
                    int version = (int)dataset.Attributes["Version"].Value;
                    for (ulong idx = 0; idx < data.Dims[0]; idx++)
                    {
                        Buffer.BlockCopy(data.Data, position, buffer, 0, size);
                        InfoSpike info = new InfoSpike();
                        info.ToObject(buffer, version);
                        sourceInfo.Add(info.ID, info);
                        position += size;
                    }
                }
            }

            return sourceInfo;

        }

        /// <summary>
        /// Works like RetrieveEventStream: one DataIOSpikes over the whole spike meta dictionary,
        /// replaced by each matching data dataset in turn.
        /// </summary>
        private SpikeStream RetrieveSpikeStream(Hdf5Group group)
        {
            SpikeStream stream = new SpikeStream((enSpikeSubType)Enum.Parse(typeof(enSpikeSubType), (string)group.Attributes[StreamSubType].Value)) ;



            var sourceInfo = ReadSpikeMeta(group);

           

            for (int i = 0; i < group.Datasets.Count; i++)
            {
                var dataset = group.Datasets[i];

                var datasetEntity = new Identifier();
                datasetEntity.Read(dataset);
                if (datasetEntity.TypeID == TypeIDSpikeEntityData)
                {
                    dataset.Open();
                    stream.DataIO = new DataIOSpikes(sourceInfo);
                    stream.DataIO.SetDataset(dataset);
                }
            }

            return stream;
        }

        /// <summary>
        /// Same record layout as the sensor meta, read from datasets of the segment meta type.
        /// </summary>
        private Dictionary<int, InfoSegment> ReadSegmentMeta(Hdf5Group group)
        {
            // Records are decoded into InfoSegment, and duplicate IDs throw as in the other meta
            // readers.
            Dictionary<int, InfoSegment> sourceInfo = new Dictionary<int, InfoSegment>();

            for (int i = 0; i < group.Datasets.Count; i++)
            {
                Hdf5Dataset dataset = group.Datasets[i];

                Identifier datasetEntity = new Identifier();
                datasetEntity.Read(dataset);
                if (datasetEntity.TypeID == TypeIDSegmentEntityMeta)
                {
                    dataset.Open();
                    DatasetPacket<byte> data = dataset.ReadByteArray();
                    int position = 0;
                    int size = dataset.DataType.Size;
                    byte[] buffer = new byte[size];
                    int version = (int)dataset.Attributes["Version"].Value;
                    for (ulong idx = 0; idx < data.Dims[0]; idx++)
                    {
                        Buffer.BlockCopy(data.Data, position, buffer, 0, size);
                        InfoSegment info = new InfoSegment();
                        info.ToObject(buffer, version);
                        sourceInfo.Add(info.ID, info);
                        position += size;
                    }
                }
            }

            return sourceInfo;
        }

        /// <summary>
        /// Adds the segment stream of the group to the acquisition and returns its Guid. Its data
        /// belong to the first entity, as Writer.AddStream laid them out.
        /// </summary>
        private Guid RetrieveSegmentData(Hdf5Group group)
        {
            // The group's Identifier is read again here because this method stores the stream
            // itself and returns its InstanceID.
            var entity = new Identifier();
            entity.Read(group);
            SegmentStream stream = new SegmentStream((enSegmentSubType)Enum.Parse(typeof(enSegmentSubType), (string)group.Attributes[StreamSubType].Value));

            var sourceInfo = ReadSegmentMeta(group);

            for (int i = 0; i < group.Datasets.Count; i++)
            {
                var dataset = group.Datasets[i];

                var datasetEntity = new Identifier();
                datasetEntity.Read(dataset);
                if (datasetEntity.TypeID == TypeIDSegmentEntityData)
                {
                    dataset.Open();
                    // Only the first InfoSegment the dictionary enumerates reaches the reader. An
                    // empty meta dictionary makes the [0] index throw ArgumentOutOfRangeException,
                    // which Open catches.
                    stream.DataIO = new DataIOSegment(new List<InfoSegment>(sourceInfo.Values)[0]);
                    stream.DataIO.SetDataset(dataset);
                }
            }

            // Added only after all datasets are processed, so the stored stream already has its
            // final DataIO.
            File.Acquisition.SegmentData.Add(entity.InstanceID, stream);
            return entity.InstanceID;
        }

        #endregion

        #region Data Reading Methods

        /// <summary>
        /// Reads the selected amount of data
        /// </summary>
        /// <param name="stream">This parameter defines which stream has to be read, a stream is identified by its Guid</param>
        /// <param name="entityID">The region within the stream</param>
        /// <param name="datasetID">The data chunk within the region</param>
        /// <param name="frame"></param>
        /// <returns></returns>
        public async Task<DataBlock<T>> ReadSensorDataAsync<T>(Guid stream, int entityID, int datasetID, Frame frame)
        {
            // The stream, region and chunk lookups run inside the worker task, so a missing key
            // surfaces as KeyNotFoundException when the task is awaited.
            return await ReadFromFileWithLock(() =>
            {
                return File.Acquisition.SensorData[stream].DataIO[entityID][datasetID].Read<T>(frame);
            });
        }
        public async Task<DataBlock<T>> ReadSensorDataAsync<T>(Guid stream, int entityID, int datasetID, Frame frame, T[] array)
        {
            return await ReadFromFileWithLock(() =>
            {
                // The ref refers to the lambda's captured copy of the array parameter. If Read
                // assigns a new array, the caller's variable keeps the old reference and sees the
                // new data only through the returned block.
                return File.Acquisition.SensorData[stream].DataIO[entityID][datasetID].Read(frame, ref array);
            });
        }

        public async Task<DataBlock<T>> ReadSensorDataAsync<T>(Guid stream, int entityID, int datasetID, Frame frame, long from, long to)
        {
            return await ReadFromFileWithLock(() =>
            {
                // The from and to range is handed to the chunk reader unchanged.
                return File.Acquisition.SensorData[stream].DataIO[entityID][datasetID].Read<T>(frame, from, to);
            });
        }
        public async Task<DataBlock<T>> ReadSensorDataAsync<T>(Guid stream, int entityID, int datasetID, Frame frame, long from, long to, T[] array)
        {
            return await ReadFromFileWithLock(() =>
            {
                // Combines the range read with a caller-supplied array, passed by ref to the
                // captured parameter as in the other array overload.
                return File.Acquisition.SensorData[stream].DataIO[entityID][datasetID].Read(frame, from, to, ref array);
            });
        }


        /// <summary>
        /// Reads the selected amount of data, for contigous/streamed data
        /// </summary>
        /// <param name="stream">The stream to read from</param>
        /// <param name="datasetID">The data chunk to read</param>
        /// <returns></returns>
        public async Task<Dictionary<int, T[]>> ReadChannelDataAsync<T>(Guid stream, int datasetID)
        {
            return await ReadFromFileWithLock(() =>
            {
                // datasetID is the DataChunkID key under which RetrieveChannelStream stored the
                // chunk reader.
                return File.Acquisition.ChannelData[stream].DataIO[datasetID].Read<T>();
            });
        }

        public async Task<Dictionary<int, T[]>> ReadChannelDataAsync<T>(Guid stream, int datasetID, long from, long to)
        {
            return await ReadFromFileWithLock(() =>
            {
                // Range variant of the same chunk lookup; from and to are passed through
                // unchanged.
                return File.Acquisition.ChannelData[stream].DataIO[datasetID].Read<T>(from, to);
            });
        }

        /// <summary>
        /// Reads the specified event list
        /// </summary>
        /// <param name="stream">The event stream to read</param>
        /// <returns></returns>
        public async Task<Dictionary<int, List<DataEvent<T>>>> ReadEventsAsync<T>(Guid stream) where T : struct
        {
            return await ReadFromFileWithLock(() =>
            {
                // An event stream has one reader, so only the stream Guid is needed to reach it.
                return File.Acquisition.EventData[stream].DataIO.Read<T>();
            });
        }

        /// <summary>
        /// Reads the segments of the specified stream.
        /// </summary>
        /// <param name="stream">The segment stream to read</param>
        /// <param name="entityID"></param>
        /// <returns></returns>
        public async Task<List<DataSegment<T>>> ReadSegmentsAsync<T>(Guid stream, int entityID) where T : struct
        {

            return await ReadFromFileWithLock(() =>
            {
                // Reads through the single DataIOSegment that RetrieveSegmentData built from the
                // first segment meta record.
                return File.Acquisition.SegmentData[stream].DataIO.Read<T>();
            });
        }

        /// <summary>
        /// Read all spikes from the specified stream
        /// </summary>
        /// <param name="stream">the stream to read from</param>
        /// <returns></returns>
        public async Task<Dictionary<int, List<Spike>>> ReadSpikesAsync(Guid stream)
        {
            return await ReadFromFileWithLock(() =>
            {
                // Spike streams also keep one reader each, so the whole stream is read by its Guid
                // alone.
                return File.Acquisition.SpikeData[stream].DataIO.Read();
            });
        }

        /// <summary>
        /// Locks the access to the HDF5 if the AllowParallelAccess is set to false, then reads from the file using the given generic Func
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="accessFunction"></param>
        /// <returns></returns>
        private async Task<T> ReadFromFileWithLock<T>(Func<T> accessFunction)
        {
            // The lock is taken before the work is queued and held until the awaited task
            // completes. With parallel access off, only one read, Open or Close runs at a time.
            if (!AllowParallelAccess)
                AccessLock.Lock();

            try
            {
                // Any exception thrown by the read reaches the caller through the returned task;
                // the lock is released first.
                return await Task.Run<T>(accessFunction);

            }
            finally
            {
                if (!AllowParallelAccess)
                    AccessLock.Release();
            }
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Returns the target path of an external link to the acquisition group.
        /// </summary>
        /// <returns>
        /// The target path if the acquisition group is an external link (null if it cannot be resolved), the file name otherwise
        /// </returns>
        public string GetAcquisitionTargetPath()
        {
            
            // Checks the acquisition link by name in the file held in h5File, which Open or
            // OpenImport must have assigned before this call.
            if (LinkHelper.IsExternalLink(h5File, TypeAcquisition))
            {
                try
                {
                    return LinkHelper.GetExternalLinkTarget(h5File, TypeAcquisition);
                    
                }
                catch (Hdf5LinkAccessException hx)
                {
                    // An external link whose target cannot be resolved yields null instead of an
                    // exception.
                    return null;
                }
            }
            else
            {
                // A non-external acquisition group lives in this file, so the file's own name is
                // the target.
                return h5File.FileName;
            }

        }

        #endregion

        #region IDisposeable

        public void Dispose()
        {
        }

        #endregion
    }
}
