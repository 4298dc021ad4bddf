/*
 * Holds three plain values, MinimumEventCount, PreSpikeInterval and PostSpikeInterval, and moves
 * them between instances and a packed binary/HDF5 record. The properties raise no events; only the
 * SettingsBase Copy override signals a change, through the inherited NotifyReset. ToArray,
 * ToObject and GetH5DataType share one field order: an Int32 followed by two Int64 values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Branelor.CMOS.Base;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Tools
{
    public class SettingsStaCreator : SettingsBase
    {
        public static string Type = "SettingsStaCreator";

        public static Guid TypeID = new Guid("935A1AA6-4082-482E-9D4D-1AD60D1B1680");

        public int MinimumEventCount { get; set; }

        public long PreSpikeInterval { get; set; }

        public long PostSpikeInterval { get; set; }

        public SettingsStaCreator(string name)
        {
            ID = new Identifier(Type, TypeID, name, Guid.NewGuid());
            Version = 1;

            Notify = true;

            // PreSpikeInterval and PostSpikeInterval both default to 2000, a symmetric span of
            // 4000 in total.
            MinimumEventCount = 20;
            PreSpikeInterval = 2000;
            PostSpikeInterval = 2000;
        }

        /// <summary>
        /// Does nothing unless copyFrom is a SettingsStaCreator, and never copies ID or Version.
        /// Assignment order here does not matter since none of the setters raises events.
        /// </summary>
        public override void Copy(SettingsBase copyFrom)
        {
            if (copyFrom is SettingsStaCreator)
            {
                SettingsStaCreator settings = copyFrom as SettingsStaCreator;

                MinimumEventCount = settings.MinimumEventCount;
                PostSpikeInterval = settings.PostSpikeInterval;
                PreSpikeInterval = settings.PreSpikeInterval;

                NotifyReset();
            }
        }

        /// <summary>
        /// Writes 20 bytes: the 4-byte count, then the two 8-byte intervals, pre before post.
        /// </summary>
        public override byte[] ToArray()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            bw.Write(MinimumEventCount);
            bw.Write(PreSpikeInterval);
            bw.Write(PostSpikeInterval);

            return ms.ToArray();
        }

        /// <summary>
        /// Must read exactly what ToArray wrote, Int32 first. A buffer under 20 bytes throws
        /// EndOfStreamException.
        /// </summary>
        public override void ToObject(byte[] buffer, int version)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(buffer));

            MinimumEventCount = br.ReadInt32();
            PreSpikeInterval = br.ReadInt64();
            PostSpikeInterval = br.ReadInt64();
        }

        /// <summary>
        /// One entry per value in ToArray's order, with Int32 for the count matching its 4-byte
        /// write.
        /// </summary>
        public override System.Collections.Generic.List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            return new System.Collections.Generic.List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("MinimumEventCount", enRawDataType.Int32),

                new Tuple<string, enRawDataType>("PreSpikeInterval", enRawDataType.Int64),
                new Tuple<string, enRawDataType>("PostSpikeInterval", enRawDataType.Int64)
            };
        }
    }
}
