/*
 * Turns stream entity descriptions into fixed-layout byte records and back. Each public
 * WriteMetaDataset overload lists the record members through Members and passes a writer callback
 * to the private generic WriteMetaDataset, which makes one record per entity. The matching
 * ToObject reads the fields back in the same order with a BinaryReader. Strings pass through a
 * record as 8-byte native pointers: ToPointer makes them and ToText reads them. ToArray and
 * ToEvent do the same for a single event, as a 20-byte header followed by the info values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Branelor.DataStream;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// Stores the entities of frame, channel, event and segment streams as records of a meta
    /// dataset, as DataTypeExtensions does for spikes. Strings are pointers to native copies,
    /// which stay allocated.
    /// </summary>
    public static class DataStreamExtensions
    {
        /// <summary>
        /// Following TypeHelper, Int maps to a 32-bit integer, Long to a 64-bit one, and Text to a
        /// variable-length string whose record slot is an 8-byte pointer. All the record widths
        /// below follow from these three.
        /// </summary>
        private const enRawDataType Int = enRawDataType.RawInt32;
        private const enRawDataType Long = enRawDataType.RawInt64;
        private const enRawDataType Text = enRawDataType.RawChar;

        public static void WriteMetaDataset(Hdf5Group group, Dictionary<int, InfoFrame> entities)
        {
            var dataType = AnalogDataType();
            // With the 52-byte analog prefix, eight 4-byte ints and one 8-byte pointer, a frame
            // record is 92 bytes. The writes below must follow this member order exactly.
            dataType.AddRange(Members("Left,Top,Right,Bottom,ReferenceLeft,ReferenceTop,ReferenceRight,ReferenceBottom,ConversionFactors",
                Int, Int, Int, Int, Int, Int, Int, Int, Text));
            WriteMetaDataset(group, BaseH5IO.TypeSensorEntityMeta, BaseH5IO.TypeIDSensorEntityMeta, dataType, entities, (record, info) =>
            {
                WriteAnalog(record, info);
                // An entity without a reference frame is taken as the whole chip.
                var reference = info.ReferenceFrame ?? info.Frame;
                // Writing Frame first and then the reference gives the Left..Bottom,
                // ReferenceLeft..ReferenceBottom order that the member names declare.
                foreach (Frame frame in new[] { info.Frame, reference })
                {
                    record.Write(frame.Left);
                    record.Write(frame.Top);
                    record.Write(frame.Right);
                    record.Write(frame.Bottom);
                }
                record.Write(ToPointer(string.Join(",", info.SensorConversionFactors.Cast<long>())));
            });
        }

        public static void ToObject(this InfoFrame info, byte[] buffer, int version)
        {
            var record = new BinaryReader(new MemoryStream(buffer));
            ReadAnalog(record, info);
            // The reference rectangle is always read. An entity written without a reference
            // therefore comes back with a ReferenceFrame equal in value to Frame, not null.
            info.Frame = new Frame(record.ReadInt32(), record.ReadInt32(), record.ReadInt32(), record.ReadInt32());
            info.ReferenceFrame = new Frame(record.ReadInt32(), record.ReadInt32(), record.ReadInt32(), record.ReadInt32());
            // The factors are listed column by column, as SensorConversionFactors enumerates them.
            string[] factors = ToText(record).Split(',');
            for (int k = 0; k < factors.Length; k++)
            {
                // The column advances every Height factors. For example, with Left 2, Top 5 and
                // Height 3, factor k=4 goes to (2+1, 5+1) = (3, 6).
                info.SetSensorConversionFactor(info.Frame.Left + k / info.Frame.Height, info.Frame.Top + k % info.Frame.Height, long.Parse(factors[k]));
            }
        }

        public static void WriteMetaDataset(Hdf5Group group, Dictionary<int, InfoChannel> entities)
        {
            var dataType = AnalogDataType();
            dataType.AddRange(Members("ConversionFactor", Long));
            // A channel record is the 52-byte analog prefix plus an 8-byte factor, 60 bytes in
            // all.
            WriteMetaDataset(group, BaseH5IO.TypeChannelEntityMeta, BaseH5IO.TypeIDChannelEntityMeta, dataType, entities, (record, info) =>
            {
                WriteAnalog(record, info);
                record.Write(info.ConversionFactor);
            });
        }

        public static void ToObject(this InfoChannel info, byte[] buffer, int version)
        {
            var record = new BinaryReader(new MemoryStream(buffer));
            ReadAnalog(record, info);
            info.ConversionFactor = record.ReadInt64();
        }

        public static void WriteMetaDataset(Hdf5Group group, Dictionary<int, InfoEvent> entities)
        {
            // An event entity record is 4+4+8+8 = 24 bytes.
            WriteMetaDataset(group, BaseH5IO.TypeEventEntityMeta, BaseH5IO.TypeIDEventEntityMeta, Members("ID,GroupID,Label,RawDataType", Int, Int, Text, Text), entities, (record, info) =>
            {
                record.Write(info.ID);
                record.Write(info.GroupID);
                record.Write(ToPointer(info.Label));
                // The enum is stored by its member name. Parse reads it back and accepts only an
                // exact name.
                record.Write(ToPointer(info.RawDataType.ToString()));
            });
        }

        public static void ToObject(this InfoEvent info, byte[] buffer, int version)
        {
            var record = new BinaryReader(new MemoryStream(buffer));
            info.ID = record.ReadInt32();
            info.GroupID = record.ReadInt32();
            info.Label = ToText(record);
            info.RawDataType = Parse<enRawDataType>(ToText(record));
        }

        /// <summary>
        /// The source of a segment is kept by its Tick and RawDataType, the two the segment data
        /// depend on.
        /// </summary>
        public static void WriteMetaDataset(Hdf5Group group, Dictionary<int, InfoSegment> entities)
        {
            // There is no analog prefix here. The record is 4+4 bytes of IDs plus six 8-byte
            // slots, 56 bytes in all.
            var dataType = Members("ID,GroupID,Label,SegmentType,PreInterval,PostInterval,SourceTick,SourceRawDataType", Int, Int, Text, Text, Long, Long, Long, Text);
            WriteMetaDataset(group, BaseH5IO.TypeSegmentEntityMeta, BaseH5IO.TypeIDSegmentEntityMeta, dataType, entities, (record, info) =>
            {
                // The cast throws InvalidCastException when SourceFrame is not an InfoBaseAnalog.
                var source = (InfoBaseAnalog)info.SourceFrame;
                record.Write(info.ID);
                record.Write(info.GroupID);
                record.Write(ToPointer(info.Label));
                record.Write(ToPointer(info.SegmentType.ToString()));
                record.Write(info.PreInterval);
                record.Write(info.PostInterval);
                record.Write(source.Tick);
                record.Write(ToPointer(source.RawDataType.ToString()));
            });
        }

        public static void ToObject(this InfoSegment info, byte[] buffer, int version)
        {
            var record = new BinaryReader(new MemoryStream(buffer));
            info.ID = record.ReadInt32();
            info.GroupID = record.ReadInt32();
            info.Label = ToText(record);
            info.SegmentType = Parse<enSegmentType>(ToText(record));
            info.PreInterval = record.ReadInt64();
            info.PostInterval = record.ReadInt64();
            // Only Tick and RawDataType come back, into a new InfoChannel. Every other field of
            // the source keeps the default InfoChannel gives it.
            info.SourceFrame = new InfoChannel() { Tick = record.ReadInt64(), RawDataType = Parse<enRawDataType>(ToText(record)) };
        }

        /// <summary>
        /// An event record: 4-byte ID, 8-byte time stamp, 8-byte duration, then one info value of
        /// the event's type.
        /// </summary>
        public static List<Tuple<string, enRawDataType>> GetEventDataType(this InfoEvent info)
        {
            return Members("EventID,TimeStamp,Duration,Info", Int, Long, Long, info.RawDataType);
        }

        public static byte[] ToArray<T>(this DataEvent<T> evt, int sizeT) where T : struct
        {
            var record = new List<byte>();
            // ToEvent reads these three fields at offsets 0, 4 and 12. The 20-byte header holds
            // only while EventID is 4 bytes and TimeStamp and Duration are 8 each. Both sides use
            // the machine's byte order.
            record.AddRange(BitConverter.GetBytes(evt.EventID));
            record.AddRange(BitConverter.GetBytes(evt.TimeStamp));
            record.AddRange(BitConverter.GetBytes(evt.Duration));
            // With null Data the record is the header alone, and ToEvent then returns an empty
            // info array.
            if (evt.Data != null)
            {
                // Buffer.BlockCopy counts bytes, so sizeT must be the byte size of T.
                byte[] info = new byte[evt.Data.Length * sizeT];
                Buffer.BlockCopy(evt.Data, 0, info, 0, info.Length);
                record.AddRange(info);
            }
            return record.ToArray();
        }

        public static DataEvent<T> ToEvent<T>(this byte[] record, int sizeT) where T : struct
        {
            // For example, a 36-byte record with sizeT 8 holds (36-20)/8 = 2 values. Trailing
            // bytes that do not fill a whole value are dropped.
            T[] info = new T[(record.Length - 20) / sizeT];
            Buffer.BlockCopy(record, 20, info, 0, info.Length * sizeT);
            return new DataEvent<T>(BitConverter.ToInt32(record, 0), BitConverter.ToInt64(record, 4), BitConverter.ToInt64(record, 12), false, info);
        }

        /// <summary>
        /// One record per entity in a dataset of exactly that many records, with Type and TypeID
        /// of the entity meta and a "Version" attribute.
        /// </summary>
        private static void WriteMetaDataset<T>(Hdf5Group group, string type, Guid typeID, List<Tuple<string, enRawDataType>> dataType,
            Dictionary<int, T> entities, Action<BinaryWriter, T> write)
        {
            // The type string also becomes the instance name, and that name is the dataset name in
            // the group. Each call gets a new InstanceID.
            var identifier = new Identifier()
            {
                Instance = type,
                InstanceID = Guid.NewGuid(),
                Type = type,
                TypeID = typeID
            };

            var dataset = group.Datasets.Add(identifier.Instance);
            // The dataset is sized to the entity count, so an empty dictionary gives a dataset of
            // zero records.
            dataset.Initialize(dataType, (ulong)entities.Count);
            identifier.Write(dataset);
            dataset.Attributes.Add("Version", 1);

            // Records follow the dictionary's enumeration order, which is not guaranteed to be key
            // order. Each WriteToBuffer call writes exactly one record.
            foreach (var item in entities.Values)
            {
                var record = new BinaryWriter(new MemoryStream());
                write(record, item);
                dataset.WriteToBuffer(((MemoryStream)record.BaseStream).ToArray(), 1);
            }
            dataset.Close();
        }

        private static List<Tuple<string, enRawDataType>> AnalogDataType()
        {
            // Following the widths above, this shared prefix is 4+4+8+8+8+4+8+4+4 = 52 bytes.
            return Members("ID,GroupID,Label,RawDataType,Unit,Exponent,Tick,ADZero,ADCBits", Int, Int, Text, Text, Text, Int, Long, Int, Int);
        }

        /// <summary>
        /// ReadAnalog reads the same fields in this same order. Changing one side alone shifts
        /// every later field.
        /// </summary>
        private static void WriteAnalog(BinaryWriter record, InfoBaseAnalog info)
        {
            record.Write(info.ID);
            record.Write(info.GroupID);
            record.Write(ToPointer(info.Label));
            record.Write(ToPointer(info.RawDataType.ToString()));
            record.Write(ToPointer(info.Unit.Type.ToString()));
            record.Write(info.Unit.Exponent);
            record.Write(info.Tick);
            record.Write(info.ADZero);
            record.Write(info.ADCBits);
        }

        private static void ReadAnalog(BinaryReader record, InfoBaseAnalog info)
        {
            info.ID = record.ReadInt32();
            info.GroupID = record.ReadInt32();
            info.Label = ToText(record);
            info.RawDataType = Parse<enRawDataType>(ToText(record));
            // The unit type is read before the exponent, matching the order in which WriteAnalog
            // writes them.
            info.Unit = new Unit(Parse<enUnit>(ToText(record)), record.ReadInt32());
            info.Tick = record.ReadInt64();
            info.ADZero = record.ReadInt32();
            info.ADCBits = record.ReadInt32();
        }

        private static List<Tuple<string, enRawDataType>> Members(string names, params enRawDataType[] types)
        {
            // Names and types pair up by position. "ConversionFactor" with Long gives one member;
            // fewer types than names throws when indexing types.
            return names.Split(',').Select((name, i) => new Tuple<string, enRawDataType>(name, types[i])).ToList();
        }

        private static long ToPointer(string text)
        {
            // The text is trimmed before copying, so surrounding spaces do not survive a round
            // trip. A null string throws in Trim.
            return Marshal.StringToHGlobalAnsi(text.Trim()).ToInt64();
        }

        private static string ToText(BinaryReader record)
        {
            // Reads the 8-byte pointer slot and copies the ANSI string it points to.
            return Marshal.PtrToStringAnsi(new IntPtr(record.ReadInt64()));
        }

        private static T Parse<T>(string text)
        {
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name the enum
            // lacks.
            return (T)Enum.Parse(typeof(T), text);
        }
    }
}
