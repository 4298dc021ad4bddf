/*
 * Builds a recording file on top of the HDF5 wrapper. Open creates the file and writes its meta
 * and lab book, AddAcquisition adds a top-level group, and the AddStream overloads add one
 * subgroup per stream with its identifier, subtype and entity meta. Each stream's data writer is
 * registered in the File.Acquisition tables, keyed by stream Guid, and the Write methods look it
 * up there. Frame and analog streams are split into numbered chunks: AddStream starts a counter,
 * each AddStreamDatasets call increments it and creates fresh datasets, and later writes go to the
 * current chunk. Event, spike and segment streams get one dataset each, created in AddStream.
 */
using Branelor.DataStream;
using Branelor.DataTypes;
using Branelor.Hdf5.FileIO.Helpers;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Branelor.Hdf5.FileIO
{
    public class Writer : BaseH5IO
    {
        public FileMeta FileMeta
        {
            // Set by Open from the meta it writes into the new file.
            get { return File.Meta; }
        }

        /// <summary>
        /// Current chunk number per stream Guid. AddStream starts it at 0, so the first chunk
        /// created by AddStreamDatasets is numbered 1. Open clears it.
        /// </summary>
        private Dictionary<Guid, int> currentDataChunkID = new Dictionary<Guid, int>();
        /// <summary>
        /// Passed to every dataset this class creates.
        /// </summary>
        private Dictionary<Filter.TypeId, Filter> filterPipeline = new Dictionary<Filter.TypeId, Filter>();

        public Writer()
        {
            // One in-memory file model per Writer; it collects the stream writers that the Write
            // methods look up.
            File = new BranelorHdfFile();
        }

        public Hdf5File OpenExport(string fileName)
        {
            // The export file is tagged with the settings file type and a fresh instance Guid;
            // unlike Open, File.FileID and File.Meta are left as they are.
            Identifier id = new Identifier(SettingsFileType, SettingsFileTypeID, fileName, Guid.NewGuid());
            h5File = Hdf5File.Create(fileName, id);
            return h5File;
        }

        public void CloseExport()
        {
            // Does nothing when neither Open nor OpenExport has created a file.
            if (h5File != null)
            {
                h5File.Close();
                h5File.Dispose();
            }
        }

        public Hdf5File Open(string fileName, FileMeta meta, LabBook labBook)
        {
            // Counters are reset so that streams of a previous file can be added again without
            // Dictionary.Add throwing on a duplicate Guid.
            currentDataChunkID.Clear();

            File.FileID = new Identifier(DataFileType, DataFileTypeID, fileName, Guid.NewGuid());
            h5File = Hdf5File.Create(fileName, File.FileID);
            // Meta and lab book are written right after creation, before any acquisition or stream
            // groups exist.
            meta.Write(h5File);
            labBook.Write(h5File);
            File.Meta = meta;

            return h5File;
        }

        /// <summary>
        /// Updates the acquisition duration of this file.
        /// </summary>
        /// <param name="duration">Recording duration.</param>
        public void UpdateAcquisitionDuration(long duration)
        {
            // update duration of file
            if (h5File.Attributes.Contains("LB.RecordingDuration"))
            {
                // The recording duration is only changed when present, never created: the value is
                // set in memory first and then pushed to the file with Update.
                h5File.Attributes["LB.RecordingDuration"].Value = duration;
                h5File.Attributes.Update(h5File.Attributes["LB.RecordingDuration"]);
            }

            foreach (var grp in h5File.Groups)
            {
                Identifier grpId = new Identifier();
                grpId.Read(grp);
                // Only top-level groups whose stored identifier carries the acquisition type ID
                // get a To attribute; source groups and others are skipped.
                if (grpId.TypeID == TypeIDAcquisition)
                {
                    if (grp.Attributes.Contains("To"))
                    {
                        grp.Attributes["To"].Value = duration;
                        grp.Attributes.Update(grp.Attributes["To"]);
                    }
                    else
                    {
                        grp.Attributes.Add("To", duration);
                    }
                }
            }
        }

        public Hdf5Group AddAcquisition(string label, DataSourceMeta meta)
        {
            Identifier id = new Identifier()
            {
                Instance = label,
                InstanceID = Guid.NewGuid(),
                Type = TypeAcquisition,
                TypeID = TypeIDAcquisition
            };

            // The group is named after the label and gets a fresh InstanceID on every call.
            var grp = AddGroup(h5File, id);
            meta.Write(grp);
            return grp;
        }

        public Hdf5Group AddStream(Hdf5Group group, InfoStreamFrame infoStream)
        {
            // Dictionary.Add throws if this Guid was already added since the last Open, so each
            // frame stream can be added once per file.
            currentDataChunkID.Add(infoStream.Stream, 0);

            Identifier id = new Identifier()
            {
                Instance = infoStream.Label,
                InstanceID = infoStream.Stream,
                Type = TypeSensorStream,
                TypeID = TypeIDSensorStream
            };

            // The stream subgroup is named after the stream label and tagged with the stream Guid
            // as its InstanceID.
            var grp = group.Groups.Add(id.Instance);
            id.Write(grp);
            SetAttribute(grp, enRawDataType.Text, StreamSubType, infoStream.DataSubType.ToString());
            DataStreamExtensions.WriteMetaDataset(grp, infoStream.Entities.GetItems());
            return grp;
        }

        public void AddStreamDatasets(Hdf5Group streamGroup, InfoStreamFrame infoStream)
        {
            // Starts a new chunk. The counter must exist from AddStream, otherwise the indexer
            // throws KeyNotFoundException.
            currentDataChunkID[infoStream.Stream]++;

            foreach (InfoFrame info in infoStream.Entities.GetItems().Values)
            {
                DataIOArray dio = new DataIOArray(info, currentDataChunkID[infoStream.Stream]);
                // One dataset per entity and chunk, named from the entity data prefix, the entity
                // ID and the chunk number; entity 3 in chunk 2 gives a name ending in " 3 2".
                dio.CreateDataset(streamGroup, TypeSensorEntityData + " " + info.ID + " " + currentDataChunkID[infoStream.Stream], filterPipeline);


                // add sensor channel to main file instance file structure;
                if (!File.Acquisition.SensorData.ContainsKey(infoStream.Stream))
                {
                    // The first chunk of a stream creates its SensorStream entry and the nested
                    // table: entity ID, then chunk number, then writer.
                    File.Acquisition.SensorData.Add(infoStream.Stream, new SensorStream(infoStream.DataSubType));
                    File.Acquisition.SensorData[infoStream.Stream].DataIO = new Dictionary<int, Dictionary<int, DataIOArray>>();
                }

                if (!File.Acquisition.SensorData[infoStream.Stream].DataIO.ContainsKey(dio.Meta.ID))
                {
                    File.Acquisition.SensorData[infoStream.Stream].DataIO.Add(dio.Meta.ID, new Dictionary<int, DataIOArray>());
                }

                // The chunk number was just incremented, so adding it to the entity's table does
                // not collide with earlier chunks.
                File.Acquisition.SensorData[infoStream.Stream].DataIO[info.ID].Add(currentDataChunkID[infoStream.Stream], dio);
            }
        }

        public Hdf5Group AddStream(Hdf5Group group, InfoStreamAnalog infoStream)
        {
            // As with frame streams, adding the same Guid twice before the next Open throws.
            currentDataChunkID.Add(infoStream.Stream, 0);

            Identifier id = new Identifier()
            {
                Instance = infoStream.Label,
                InstanceID = infoStream.Stream,
                Type = TypeChannelStream,
                TypeID = TypeIDChannelStream
            };

            var grp = group.Groups.Add(id.Instance);
            id.Write(grp);
            SetAttribute(grp, enRawDataType.Text, StreamSubType, infoStream.DataSubType.ToString());
            DataStreamExtensions.WriteMetaDataset(grp, infoStream.Entities.GetItems());

            return grp;
        }

        public void AddStreamDatasets(Hdf5Group streamGroup, InfoStreamAnalog infoStream)
        {
            currentDataChunkID[infoStream.Stream]++;

            // add channel data io
            DataIOChannels dio = new DataIOChannels(infoStream, currentDataChunkID[infoStream.Stream]);
            // All channels of a chunk share one dataset, so only the chunk number goes into its
            // name.
            dio.CreateDataset(streamGroup, TypeChannelEntityData + " " + currentDataChunkID[infoStream.Stream], filterPipeline);

            // add sensor channel to main file instance file structure;
            if (!File.Acquisition.ChannelData.ContainsKey(infoStream.Stream))
            {
                File.Acquisition.ChannelData.Add(infoStream.Stream, new ChannelStream(infoStream.DataSubType));
                File.Acquisition.ChannelData[infoStream.Stream].DataIO = new Dictionary<int, DataIOChannels>();
            }

            // Keyed by chunk number alone; WriteChannel later picks the writer of the current
            // chunk.
            if (!File.Acquisition.ChannelData[infoStream.Stream].DataIO.ContainsKey(currentDataChunkID[infoStream.Stream]))
            {
                File.Acquisition.ChannelData[infoStream.Stream].DataIO.Add(currentDataChunkID[infoStream.Stream], dio);
            }
        }

        public void AddStream(Hdf5Group group, InfoStreamEvent infoStream)
        {
            Identifier id = new Identifier()
            {
                Instance = infoStream.Label,
                InstanceID = infoStream.Stream,
                Type = TypeEventStream,
                TypeID = TypeIDEventStream
            };

            var grp = group.Groups.Add(id.Instance);
            id.Write(grp);
            SetAttribute(grp, enRawDataType.Text, StreamSubType, infoStream.DataSubType.ToString());
            DataStreamExtensions.WriteMetaDataset(grp, infoStream.Entities.GetItems());

            // add events data io
            DataIOEvent dio = new DataIOEvent(infoStream.Entities.GetItems());
            // Event streams have no chunk counter: the single dataset for the stream is created
            // here.
            dio.CreateDataset(grp, TypeEventEntityData, filterPipeline);


            // add sensor channel to main file instance file structure;
            if (!File.Acquisition.EventData.ContainsKey(infoStream.Stream))
            {
                // Only the first registration of a Guid stores its writer; a later AddStream for
                // the same Guid leaves the earlier writer in place.
                File.Acquisition.EventData.Add(infoStream.Stream, new EventStream(infoStream.DataSubType));
                File.Acquisition.EventData[infoStream.Stream].DataIO = dio;
            }
        }

        public void AddStream(Hdf5Group group, InfoStreamSpike infoStream)
        {
            Identifier id = new Identifier()
            {
                Instance = infoStream.Label,
                InstanceID = infoStream.Stream,
                Type = TypeSpikeStream,
                TypeID = TypeIDSpikeStream
            };

            var grp = group.Groups.Add(id.Instance);
            id.Write(grp);
            SetAttribute(grp, enRawDataType.Text, StreamSubType, infoStream.DataSubType.ToString());
            DataTypeExtensions.WriteMetaDataset(grp, infoStream.Entities.GetItems());

            // add spike data io
            DataIOSpikes dio = new DataIOSpikes(infoStream.Entities.GetItems());
            // Spike streams also get a single dataset per stream, written later through this
            // DataIOSpikes writer.
            dio.CreateDataset(grp, TypeSpikeEntityData, filterPipeline);


            // add sensor channel to main file instance file structure;
            if (!File.Acquisition.SpikeData.ContainsKey(infoStream.Stream))
            {
                File.Acquisition.SpikeData.Add(infoStream.Stream, new SpikeStream(infoStream.DataSubType));
                File.Acquisition.SpikeData[infoStream.Stream].DataIO = dio;
            }
        }

        /// <summary>
        /// Segment streams, like event streams, write into a single dataset, laid out for the
        /// first entity of the stream.
        /// </summary>
        public void AddStream(Hdf5Group group, InfoStreamSegment infoStream)
        {
            Identifier id = new Identifier()
            {
                Instance = infoStream.Label,
                InstanceID = infoStream.Stream,
                Type = TypeSegmentStream,
                TypeID = TypeIDSegmentStream
            };

            // AddGroup does both steps the other overloads spell out inline: create the named
            // subgroup and write the identifier into it.
            var grp = AddGroup(group, id);
            SetAttribute(grp, enRawDataType.Text, StreamSubType, infoStream.DataSubType.ToString());
            DataStreamExtensions.WriteMetaDataset(grp, infoStream.Entities.GetItems());

            // add segment data io
            DataIOSegment dio = new DataIOSegment(infoStream.Entities.GetItem(infoStream.Entities.GetIDs()[0]));
            dio.CreateDataset(grp, TypeSegmentEntityData, filterPipeline);

            if (!File.Acquisition.SegmentData.ContainsKey(infoStream.Stream))
            {
                // As with events and spikes, only the first writer registered for a Guid is kept.
                File.Acquisition.SegmentData.Add(infoStream.Stream, new SegmentStream(infoStream.DataSubType));
                File.Acquisition.SegmentData[infoStream.Stream].DataIO = dio;
            }
        }

        public void WriteDataBlock<T>(Guid stream, int entityID, long from, long to, DataBlock<T> data)
        {
            // Goes to the current chunk's writer for this entity, so AddStreamDatasets must have
            // run for the stream first or a lookup throws. After a later AddStreamDatasets call,
            // writes land in the new chunk, not the old one.
            File.Acquisition.SensorData[stream].DataIO[entityID][currentDataChunkID[stream]].Write(from, to, data);
        }

        public void WriteChannel<T>(Guid stream, long timeStamp, RawDataPacket<T> packet) where T : struct
        {
            int dataChunkID = currentDataChunkID[stream];
            // The chunk number is read once, and the samples go to that chunk's analog writer at
            // timeStamp.
            File.Acquisition.ChannelData[stream].DataIO[dataChunkID].Write(timeStamp, packet.Data);
        }

        public void WriteChannel<T>(Guid stream, long timeStamp, Dictionary<int, T[]> data) where T : struct
        {
            int dataChunkID = currentDataChunkID[stream];
            // Same path as above, with the data given per channel key instead of as a packet.
            File.Acquisition.ChannelData[stream].DataIO[dataChunkID].Write(timeStamp, data);
        }

        public void WriteEvent<T>(Guid stream, DataEvent<T> evt) where T : struct
        {
            // Event, spike and segment writes use the single writer registered in AddStream; an
            // unknown Guid throws KeyNotFoundException.
            File.Acquisition.EventData[stream].DataIO.Write(evt);
        }

        public void WriteEvent<T>(Guid stream, int eventID, long timeStamp, long duration, T[] info = null) where T : struct
        {
            // The separate fields are passed on as given; info defaults to null.
            File.Acquisition.EventData[stream].DataIO.Write(eventID, timeStamp, duration, info);
        }

        public void WriteSpike<T>(Guid stream, int sensorID, long timeStamp, T[] waveform = null) where T : struct
        {
            // waveform is optional and is passed on as given, null included.
            File.Acquisition.SpikeData[stream].DataIO.Write(sensorID, timeStamp, waveform);
        }

        public void WriteSegment<T>(Guid stream, int id, DataSegment<T> segment) where T : struct
        {
            File.Acquisition.SegmentData[stream].DataIO.Write(segment);
        }

        public Hdf5Group AddSourceGroup(Identifier id, DataSourceMeta meta)
        {
            // Source groups sit directly under the file root, next to acquisition groups.
            var grp = AddGroup(h5File, id);
            meta.Write(grp);
            return grp;
        }

        public Hdf5Group AddGroup<T>(T obj, Identifier id) where T : IHasGroups
        {
            // Works on the file or on any group; the new child is named by id.Instance.
            var grp = obj.Groups.Add(id.Instance);
            id.Write(grp);
            return grp;
        }

        public void SetAttribute<T>(T obj, enRawDataType type, string name, object value) where T : IHasAttributes
        {
            // The casts unbox, so value must hold exactly the type selected by type. An int 5
            // passed with enRawDataType.Byte throws InvalidCastException instead of being
            // converted.
            if (obj.Attributes.Contains(name))
            {
                if (type == enRawDataType.Byte)
                {
                    obj.Attributes[name].Value = (byte)value;
                }
                else if (type == enRawDataType.Double)
                {
                    obj.Attributes[name].Value = (double)value;
                }
                else if (type == enRawDataType.FourByte)
                {
                    obj.Attributes[name].Value = (int)value;
                }
                else if (type == enRawDataType.EightByte)
                {
                    obj.Attributes[name].Value = (long)value;
                }
                else if (type == enRawDataType.SByte)
                {
                    obj.Attributes[name].Value = (sbyte)value;
                }
                else if (type == enRawDataType.TwoByte)
                {
                    obj.Attributes[name].Value = (short)value;
                }
                else if (type == enRawDataType.Single)
                {
                    obj.Attributes[name].Value = (float)value;
                }
                else if (type == enRawDataType.Text)
                {
                    obj.Attributes[name].Value = (string)value;
                }
                else if (type == enRawDataType.UFourByte)
                {
                    obj.Attributes[name].Value = (uint)value;
                }
                else if (type == enRawDataType.UEightByte)
                {
                    obj.Attributes[name].Value = (ulong)value;
                }
                else if (type == enRawDataType.UTwoByte)
                {
                    obj.Attributes[name].Value = (ushort)value;
                }
                // Update runs whichever branch matched; if no branch matches, the stored value is
                // written back unchanged.
                obj.Attributes.Update(obj.Attributes[name]);
            }
            else
            {
                // For a new attribute, the cast decides the type argument of the generic Add, and
                // with it the stored element type; if no branch matches, nothing is added.
                if (type == enRawDataType.Byte)
                {
                    obj.Attributes.Add(name, (byte)value);
                }
                else if (type == enRawDataType.Double)
                {
                    obj.Attributes.Add(name, (double)value);
                }
                else if (type == enRawDataType.FourByte)
                {
                    obj.Attributes.Add(name, (int)value);
                }
                else if (type == enRawDataType.EightByte)
                {
                    obj.Attributes.Add(name, (long)value);
                }
                else if (type == enRawDataType.SByte)
                {
                    obj.Attributes.Add(name, (sbyte)value);
                }
                else if (type == enRawDataType.TwoByte)
                {
                    obj.Attributes.Add(name, (short)value);
                }
                else if (type == enRawDataType.Single)
                {
                    obj.Attributes.Add(name, (float)value);
                }
                else if (type == enRawDataType.Text)
                {
                    obj.Attributes.Add(name, (string)value);
                }
                else if (type == enRawDataType.UFourByte)
                {
                    obj.Attributes.Add(name, (uint)value);
                }
                else if (type == enRawDataType.UEightByte)
                {
                    obj.Attributes.Add(name, (ulong)value);
                }
                else if (type == enRawDataType.UTwoByte)
                {
                    obj.Attributes.Add(name, (ushort)value);
                }
            }
        }


        public Hdf5Dataset WriteCustomDataset(Hdf5Group group, Identifier id, int version, List<Tuple<string, enRawDataType>> dataType, ulong[] dim, byte[] data)
        {
            var dataSet = group.Datasets.Add(id.Instance);
            // dim is passed as both size arguments of Initialize.
            bool success = dataSet.Initialize(filterPipeline, dataType, dim, dim);
            if (success)
            {
                // The raw bytes go out as one packet. The identifier and the Version attribute are
                // set only when initialization succeeded.
                dataSet.Write(new DatasetPacket<byte>(data, dim));
                id.Write(dataSet);
                SetAttribute(dataSet, enRawDataType.FourByte, "Version", version);
            }
            // The dataset is closed and returned in both cases, so the caller also gets it back
            // when initialization failed.
            dataSet.Close();
            return dataSet;
        }

        public Hdf5Dataset WriteCustomDataset(Hdf5Group group, Identifier id, int version, enRawDataType dataType, ulong[] dim, byte[] data)
        {
            var dataSet = group.Datasets.Add(id.Instance);
            // Same steps as the overload above, with one element type instead of a list of named
            // fields.
            bool success = dataSet.Initialize(filterPipeline, dataType, dim, dim);
            if (success)
            {
                dataSet.Write(new DatasetPacket<byte>(data, dim));
                id.Write(dataSet);
                SetAttribute(dataSet, enRawDataType.FourByte, "Version", version);
            }
            dataSet.Close();
            return dataSet;
        }

        public static void AddExternalLink(Hdf5Object linkLocation, string linkName, string fileName, string linkTargetPath)
        {
            // Creates linkName at linkLocation, pointing at linkTargetPath inside fileName.
            LinkHelper.CreateExternalLink(linkLocation, linkName, fileName, linkTargetPath);
        }

        public void AddLinkToExternalAcquisition(string fileName)
        {
            // TypeAcquisition serves both as the link name in this file and as the target path in
            // the other file.
            AddExternalLink(h5File, TypeAcquisition, fileName, TypeAcquisition);
        }

        public static void AddLinkToExternalAcquisition(string sourceFile, string targetFile)
        {
            // Opens sourceFile only for the link and closes it afterwards; the writer's own file
            // is not used.
            Hdf5File f = new Hdf5File(sourceFile);
            AddExternalLink(f, TypeAcquisition, targetFile, TypeAcquisition);
            f.Close();
        }
    }
}
