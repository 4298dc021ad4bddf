/*
 * Holds the options for spike-peak activity extraction: the extraction method, a minimum spike
 * count and a spatial filter smoothing factor. All three are auto-properties, so changing them
 * raises nothing by itself. Only the SettingsBase Copy override announces a change, by calling the
 * inherited NotifyReset. ToArray, ToObject and GetH5DataType describe the same three-field record
 * in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Branelor.CMOS.Base;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Tools
{
    public class SettingsSpikePeakActivity : SettingsBase
    {
        public static string Type = "SettingsSpikePeakActivity";

        public static Guid TypeID = new Guid("F5DC873B-4AED-4A54-8C19-5743908684BB");

        /// <summary>
        /// Returns a new list of enExtractMethod names on each get; these are the strings ToArray
        /// stores and ToObject parses.
        /// </summary>
        public List<string> SelectableExtractMethod
        {
            get
            {
                return new List<string>(Enum.GetNames(typeof(enExtractMethod)));
            }
        }

        public enExtractMethod ExtractMethod { get; set; }

        public decimal SpatialFilterSmoothing { get; set; }

        public int MinimumSpikes { get; set; }

        /// <summary>
        /// Defaults: the SpatialFilter method, a minimum of 10 spikes and a smoothing of 1.0.
        /// </summary>
        public SettingsSpikePeakActivity(string name)
        {
            ID = new Identifier(Type, TypeID, name, Guid.NewGuid());
            Version = 1;

            Notify = true;

            ExtractMethod = enExtractMethod.SpatialFilter;
            MinimumSpikes = 10;
            SpatialFilterSmoothing = 1.0M;
        }

        /// <summary>
        /// Ignores any copyFrom that is not a SettingsSpikePeakActivity. ID and Version are never
        /// copied.
        /// </summary>
        public override void Copy(SettingsBase copyFrom)
        {
            if (copyFrom is SettingsSpikePeakActivity)
            {
                SettingsSpikePeakActivity settings = copyFrom as SettingsSpikePeakActivity;

                ExtractMethod = settings.ExtractMethod;
                MinimumSpikes = settings.MinimumSpikes;
                SpatialFilterSmoothing = settings.SpatialFilterSmoothing;

                NotifyReset();
            }
        }

        /// <summary>
        /// The record is 20 bytes: an 8-byte slot for the method name, a 4-byte int and an 8-byte
        /// double. MinimumSpikes is the only 4-byte field, so ToObject must read it with ReadInt32
        /// and GetH5DataType must list it as Int32.
        /// </summary>
        public override byte[] ToArray()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            bw.Write(Marshal.StringToHGlobalAnsi(ExtractMethod.ToString().Trim()).ToInt64());
            bw.Write(MinimumSpikes);
            // The decimal goes out as a double and comes back through a double-to-decimal
            // conversion, so only double precision is kept.
            bw.Write((double)SpatialFilterSmoothing);

            return ms.ToArray();
        }

        /// <summary>
        /// Reads in ToArray's order. A buffer under 20 bytes throws EndOfStreamException after the
        /// earlier fields are already set.
        /// </summary>
        public override void ToObject(byte[] buffer, int version)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(buffer));

            ExtractMethod = (enExtractMethod)Enum.Parse(typeof(enExtractMethod), Marshal.PtrToStringAnsi((IntPtr)br.ReadInt64()));
            MinimumSpikes = br.ReadInt32();
            SpatialFilterSmoothing = (decimal)br.ReadDouble();
        }

        public override List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            return new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("ExtractMethod", enRawDataType.String),
                new Tuple<string, enRawDataType>("MinimumSpikes", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("SpatialFilterSmoothing", enRawDataType.Double),
            };
        }
    }
}
