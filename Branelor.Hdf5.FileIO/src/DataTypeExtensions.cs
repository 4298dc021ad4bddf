/*
 * Extension helpers that move spike stream and spike entity metadata in and out of HDF5 attributes
 * and compound records. Stream fields are stored as group attributes, with GUIDs and enums saved
 * as strings that Read parses back. GetSpikeDataType and InfoSpikeDataType describe the field
 * layouts used for spike records and metadata records. ToArray and ToObject encode and decode one
 * metadata record, storing its strings as addresses of native ANSI strings. WriteMetaDataset
 * writes one record per entity, closes the dataset and then frees those native strings.
 */
using System;
using System.Runtime.InteropServices;
using Branelor.DataStream;
using Branelor.DataTypes;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Branelor.Hdf5.FileIO
{
    public static class DataTypeExtensions
    {
        /// <summary>
        /// The attribute keys written here are the same keys Read looks up, so renaming one on
        /// either side breaks round-tripping.
        /// </summary>
        public static void Write(this InfoStreamSpike info, Hdf5Group group)
        {
            group.Attributes.Add("Stream", info.Stream.ToString());
            group.Attributes.Add("SourceStream", info.SourceStream.ToString());
            group.Attributes.Add("StreamType", info.StreamType.ToString());
            group.Attributes.Add("Version", info.Version);
            group.Attributes.Add("Label", info.Label);
            group.Attributes.Add("DataSubType", info.DataSubType.ToString());
        }
      
        public static void Read(this InfoStreamSpike info, Hdf5Group group)
        {
            var version = (int)group.Attributes["Version"].Value;
            info.Stream = new Guid((string)group.Attributes["Stream"].Value);
            info.SourceStream = new Guid((string)group.Attributes["SourceStream"].Value);
            // Enums are stored by member name, so renaming an enum member makes Enum.Parse throw
            // on files written earlier.
            info.StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), (string)group.Attributes["StreamType"].Value);
            info.Label = (string)group.Attributes["Label"].Value;
            info.DataSubType = (enSpikeSubType)Enum.Parse(typeof(enSpikeSubType), (string)group.Attributes["DataSubType"].Value);
        }

        /// <summary>
        /// Spike records start with SensorID and TimeStamp and then carry one field per waveform
        /// sample, named "1" to "N", so a WaveformLength of 3 gives five fields.
        /// </summary>
        public static List<Tuple<string, enRawDataType>> GetSpikeDataType(this InfoSpike info)
        {
            var data = new List<Tuple<string, enRawDataType>>();
            data.Add(new Tuple<string, enRawDataType>("SensorID", enRawDataType.RawInt32));
            data.Add(new Tuple<string, enRawDataType>("TimeStamp", enRawDataType.RawInt64));

            for (int i = 1; i <= info.WaveformLength; i++)
            {
                data.Add(new Tuple<string, enRawDataType>(i.ToString(), info.DataType));
            }
            return data;
        }
        
        /// <summary>
        /// The order and sizes here must match ToArray and ToObject, where each char field takes an
        /// 8-byte address, so the offsets are ID 0, GroupID 4, Label 8, PreInterval 16,
        /// PostInterval 24, RawDataType 32, Unit 40, Exponent 48 and Tick 52, for 60 bytes in all.
        /// </summary>
        public static List<Tuple<string, enRawDataType>> InfoSpikeDataType()
        {
            return new List<Tuple<string, enRawDataType>>()
            {
                new Tuple<string, enRawDataType>("ID",            enRawDataType.RawInt32),
                new Tuple<string, enRawDataType>("GroupID",       enRawDataType.RawInt32),
                new Tuple<string, enRawDataType>("Label",         enRawDataType.RawChar),
                new Tuple<string, enRawDataType>("PreInterval",   enRawDataType.RawInt64),
                new Tuple<string, enRawDataType>("PostInterval",  enRawDataType.RawInt64),
                new Tuple<string, enRawDataType>("RawDataType",    enRawDataType.RawChar),
                new Tuple<string, enRawDataType>("Unit",          enRawDataType.RawChar),
                new Tuple<string, enRawDataType>("Exponent",      enRawDataType.RawInt32),
                new Tuple<string, enRawDataType>("Tick",          enRawDataType.RawInt64)
            };
        }
    
        public static byte[] ToArray(this InfoSpike info)
        {
            var memStream = new MemoryStream();
            var binStream = new BinaryWriter(memStream);
                        
            binStream.Write(info.ID);
            binStream.Write(info.GroupID);
            // StringToHGlobalAnsi allocates unmanaged memory that stays allocated after this call,
            // and only its address goes into the record, so the caller must free the three
            // addresses at offsets 8, 32 and 40.
            binStream.Write(Marshal.StringToHGlobalAnsi(info.Label.Trim()).ToInt64());
            binStream.Write(info.PreInterval);
            binStream.Write(info.PostInterval);
            binStream.Write(Marshal.StringToHGlobalAnsi(info.DataType.ToString()).ToInt64());
            binStream.Write(Marshal.StringToHGlobalAnsi(info.Unit.Type.ToString()).ToInt64());
            binStream.Write(info.Unit.Exponent);
            binStream.Write(info.Tick);

            return memStream.ToArray();
        }

        public static void ToObject(this InfoSpike info, byte[] buffer, int version)
        {
            var rdr = new BinaryReader(new MemoryStream(buffer));
            info.ID = rdr.ReadInt32();
            info.GroupID = rdr.ReadInt32();
            // The string fields are rebuilt by reading native memory at the stored addresses, so
            // the buffer must hold addresses of ANSI strings that are still allocated in this
            // process.
            info.Label = Marshal.PtrToStringAnsi(new IntPtr(rdr.ReadInt64()));
            info.PreInterval = rdr.ReadInt64();
            info.PostInterval = rdr.ReadInt64();
            // The type and unit strings must be enum member names, or Enum.Parse throws.
            info.DataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), Marshal.PtrToStringAnsi(new IntPtr(rdr.ReadInt64())));
            var unit = (enUnit)Enum.Parse(typeof(enUnit), Marshal.PtrToStringAnsi(new IntPtr(rdr.ReadInt64())));
            var exponent = rdr.ReadInt32();
            info.Unit = new Unit(unit, exponent);
            info.Tick = rdr.ReadInt64();
        }

        public static void WriteMetaDataset(Hdf5Group group, Dictionary<int,InfoSpike> entities)
        {
            var identifier = new Identifier()
            {
                Instance = BaseH5IO.TypeSpikeEntityMeta,
                InstanceID = Guid.NewGuid(),
                Type = BaseH5IO.TypeSpikeEntityMeta,
                TypeID = BaseH5IO.TypeIDSpikeEntityMeta
            };

            int version = 1;
            var dataset = group.Datasets.Add(identifier.Instance);
            // The dataset is sized to exactly one record per entity.
            dataset.Initialize(InfoSpikeDataType(), (ulong)entities.Count);
            identifier.Write(dataset);
            dataset.Attributes.Add("Version", version);

            // The encoded records are kept so the native string addresses inside them can be freed
            // after the dataset is closed.
            var records = new List<byte[]>();
            foreach (var entityID in entities.Keys)
            {
                records.Add(entities[entityID].ToArray());
                dataset.WriteToBuffer(records[records.Count - 1], 1);
                version = entities[entityID].Version;
            }
            dataset.Close();
            // The file holds its own copies of the strings now, so the native ones made by ToArray
            // (Label, DataType and Unit at bytes 8, 32 and 40) are freed.
            foreach (var record in records)
            {
                foreach (int at in new[] { 8, 32, 40 })
                    Marshal.FreeHGlobal(new IntPtr(BitConverter.ToInt64(record, at)));
            }
        }
    }
}
