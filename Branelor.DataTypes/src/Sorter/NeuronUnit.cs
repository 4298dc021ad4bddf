/*
 * Holds the state of one sorted unit (scalar scores, a peak source, a source of averages,
 * per-channel unmixing coefficients and string tags) and converts it to and from two formats. Read
 * and Write handle an XML element named NeuronUnit whose children Read matches by element name, so
 * their order matters only where one value is used while reading another. ToArray and ToObject
 * pack the scalar fields, and optionally the tags, into a fixed binary record. GetH5DataType and
 * GetH5DataTypeWithTags list column names and types in that same record order. The constructor
 * fills Peaks, STA, SourceSignal, Tags and Unmixing with empty instances, while Roi stays null
 * until it is assigned or read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml;
using Branelor.DataStream;

namespace Branelor.DataTypes.Sorter
{
    /// <summary>
    /// One unit's record; ID gets a random Guid on construction and is replaced only by Read or
    /// ToObject.
    /// </summary>
    [Serializable]
    public class NeuronUnit
    {
        public double SDScore { get; set; }
        public double AmplitudeSD { get; set; }
        public double RSTD { get; set; }
        public double Separability { get; set; }
        public double IsoINN { get; set; }
        public double IsoIBg { get; set; }

        /// <summary>
        /// Timestamps of the peaks whose IncludePeak flag is set, in the order GetWithoutCutout
        /// returns them; with no included peak this is an empty list, not null as Amplitude gives.
        /// </summary>
        public List<long> Time => Peaks.GetWithoutCutout().Where(x => x.IncludePeak).Select(x => x.TimeStamp).ToList();

        public List<double> Amplitude
        {
            get
            {
                var result = Peaks.GetWithoutCutout().Where(x => x.IncludePeak).Select(x => x.Amplitude).ToList();
                // Callers must check for null here: with two peaks both flagged as excluded,
                // Amplitude returns null while Time returns an empty list.
                if (result.Count == 0) return null;
                return result;
            }
        }
        /// <summary>
        /// Read replaces this with a new MemoryPeakSource whenever it meets a non-empty Peaks
        /// element.
        /// </summary>
        public IPeakCutoutSource Peaks { get; set; }
        public double NoiseStd { get; set; }
        public int RoiIndex { get; set; }
        public SpatialRoi Roi { get; set; }
        public ISourceSignalSource SourceSignal { get; set; }
        /// <summary>
        /// Read passes this value to Peaks.Set when it rebuilds the peaks, so the value held at
        /// that moment is the one used.
        /// </summary>
        public long SourceSignalTick { get; set; }
        public Guid ID { get; private set; }

        /// <summary>
        /// Keyed by channel index; Write reports the length of the first array in the dictionary as
        /// the Embedding attribute.
        /// </summary>
        public Dictionary<int, double[]> Unmixing { get; set; }

        public int IcaIterations { get; set; }

        public bool IcaConverged { get; set; }
        public long Tick { get; set; }

        public IStaSignalSource STA { get; set; }

        public int ChannelIndex { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }

        public double SNR { get; set; }

        public double Skewness { get; set; }

        public double Kurtosis { get; set; }

        /// <summary>
        /// State is written to XML by member name and parsed back with Enum.Parse, so renaming a
        /// member stops files holding the old name from loading.
        /// </summary>
        public enum enState
        {
            Unchecked,
            Mixture,
            Single,
            Deleted
        }

        public enState State { get; set; }

        public List<string> Tags { get; set; }

        /// <summary>
        /// Element name used by Write to open the element and by Read to check its start and to
        /// find its end tag.
        /// </summary>
        private string name = "NeuronUnit";

        /// <summary>
        /// Every reference property except Roi gets an empty in-memory instance, so Write and
        /// ToArray can read Tags, Peaks, STA and Unmixing on a fresh unit.
        /// </summary>
        public NeuronUnit()
        {
            STA = new MemoryStaSource();
            Tags = new List<string>();
            Unmixing = new Dictionary<int, double[]>();
            Peaks = new MemoryPeakSource();
            SourceSignal = new MemorySignalSource();
            GenerateID();
        }

        /// <summary>
        /// Runs the parameterless constructor first, then replaces the empty Unmixing with the
        /// caller's dictionary object itself, so a later Read that clears Unmixing also empties the
        /// caller's dictionary.
        /// </summary>
        public NeuronUnit(int roiIndex, SpatialRoi roi, Dictionary<int,double[]> unmixing, long tick):this()
        {
            RoiIndex = roiIndex;
            Roi = roi;
            Unmixing = unmixing;
            Tick = tick;
        }

        private void GenerateID()
        {
            ID = Guid.NewGuid();
        }

        /// <summary>
        /// Expects the reader positioned before a NeuronUnit element and consumes it up to its
        /// matching end tag; children not named below are ignored, and properties without a child
        /// element keep their current values.
        /// </summary>
        public void Read(XmlReader reader)
        {
            reader.Read();
            // IsStartElement moves past whitespace to the next content node; its result is not
            // used, and the name check below throws if that node is not NeuronUnit.
            reader.IsStartElement();
            if (name != reader.Name) throw new FieldAccessException("Cannot read NeuronUnit from settings file.");
            while (reader.Read())
            {
                // The loop stops at the NeuronUnit end tag, or when the input ends.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name) /* end of element */ break;
                // Self-closing elements are skipped, so an empty list written as <Tags Count="0"
                // /> leaves Tags as it was instead of clearing it.
                if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
                {
                    if ("ID" == reader.Name)
                    {
                        ID = Guid.Parse(reader.ReadString());
                    }
                    else if ("SDScore" == reader.Name)
                    {
                        SDScore = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    }
                    else if ("AmplitudeSD" == reader.Name)
                    {
                        AmplitudeSD = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    }
                    else if ("RSTD" == reader.Name)
                    {
                        RSTD = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    }
                    else if ("Separability" == reader.Name)
                    {
                        Separability = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    }
                    else if ("IsoINN" == reader.Name)
                    {
                        IsoINN = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    }
                    else if ("IsoIBg" == reader.Name)
                    {
                        IsoIBg = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    }
                    else if ("Peaks" == reader.Name)
                    {
                        // The Count attribute decides how many Peak elements are consumed; each
                        // pass scans forward past other nodes until it reaches the next Peak
                        // element.
                        int numPeaks = int.Parse(reader.GetAttribute("Count"));
                        Peaks = new MemoryPeakSource();
                        List<SourcePeak> peaks = new List<SourcePeak>();
                        for (int i = 0; i < numPeaks; i++)
                        {
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element && (reader.Name == "Peak"))
                                {
                                    long timeStamp = long.Parse(reader.GetAttribute("Time"));
                                    double amplitude = double.Parse(reader.GetAttribute("Amplitude"), CultureInfo.InvariantCulture);
                                    // A Peak without an Include attribute counts as included.
                                    bool include = true;
                                    var toInclude = reader.GetAttribute("Include");
                                    if (toInclude != null) include = bool.Parse(toInclude);
                                    peaks.Add(new SourcePeak(timeStamp,amplitude,include));
                                    break;
                                }
                            }
                        }
                        // Write emits SourceSignalTick after Peaks, so for a file in that order
                        // this passes the value held before Read reached it, which is 0 on a new
                        // instance.
                        Peaks.Set(peaks, SourceSignalTick, false);
                    }
                    else if ("NoiseStd" == reader.Name)
                    {
                        NoiseStd = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    }
                    else if ("RoiIndex" == reader.Name)
                    {
                        RoiIndex = int.Parse(reader.ReadString());
                    }
                    else if ("SpatialRoi" == reader.Name)
                    {
                        // The element name chooses the concrete ROI type, and Roi.Read then
                        // consumes the element itself.
                        Roi = new SpatialRoi();
                        Roi.Read(reader);
                    }
                    else if ("MergedSpatialRoi" == reader.Name)
                    {    
                        Roi = new MergedSpatialRoi();
                        Roi.Read(reader);
                    }
                    else if ("Tick" == reader.Name)
                    {
                        Tick = long.Parse(reader.ReadString());
                    }
                    else if ("STA" == reader.Name)
                    {
                        // Only the index and length of each average are stored, so the arrays come
                        // back zero-filled: <Average Index="3" Count="40"/> adds a 40-element
                        // array of zeros under key 3.
                        int numStas = int.Parse(reader.GetAttribute("Count"));
                        STA = new MemoryStaSource();
                        for (int i = 0; i < numStas; i++)
                        {
                            int staIndex = -1;
                            int staCount = -1;
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element && (reader.Name == "Average"))
                                {
                                    staIndex = int.Parse(reader.GetAttribute("Index"));
                                    staCount = int.Parse(reader.GetAttribute("Count"));
                                    STA.Add(staIndex, new double[staCount]);
                                    break;
                                }
                            }
                        }
                    }
                    else if ("ChannelIndex" == reader.Name)
                    {
                        ChannelIndex = int.Parse(reader.ReadString());
                    }
                    else if ("Row" == reader.Name)
                    {
                        Row = int.Parse(reader.ReadString());
                    }
                    else if ("Column" == reader.Name)
                    {
                        Column = int.Parse(reader.ReadString());
                    }
                    else if ("SNR" == reader.Name)
                    {
                        SNR = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    }
                    else if ("Skewness" == reader.Name)
                    {
                        Skewness = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    }
                    else if ("Kurtosis" == reader.Name)
                    {
                        Kurtosis = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    }
                    else if ("State" == reader.Name)
                    {
                        // Enum.Parse here is case-sensitive and throws on a name that enState does
                        // not define.
                        State = (enState)Enum.Parse(typeof(enState), reader.ReadString());
                    }
                    else if ("IcaIterations" == reader.Name)
                    {
                        IcaIterations = int.Parse(reader.ReadString());
                    }
                    else if ("IcaConverged" == reader.Name)
                    {
                        // bool.Parse accepts the "True" and "False" text that Write produces with
                        // bool.ToString.
                        IcaConverged = bool.Parse(reader.ReadString());
                    }
                    else if ("SourceSignalTick" == reader.Name)
                    {
                        SourceSignalTick = long.Parse(reader.ReadString());
                    }
                    else if ("Tags" == reader.Name)
                    {
                        int numTags = int.Parse(reader.GetAttribute("Count"));
                        // The list is cleared before the Count tags are read, so tags from an
                        // earlier Read or ToObject are replaced, not merged.
                        Tags.Clear();
                        for (int j = 0; j < numTags; j++)
                        {        
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element && (reader.Name == "Tag"))
                                {
                                    Tags.Add(reader.ReadString());
                                    break;
                                }
                            }
                        }
                    }
                    else if ("Unmixing" == reader.Name)
                    {
                        int numUnmixings = int.Parse(reader.GetAttribute("Count"));
                        Unmixing.Clear();
                        // Each entry scans forward: a Channel element sets the key, and the next
                        // Coefficients element ends the scan; Dictionary.Add then throws if a
                        // channel index repeats.
                        for (int i = 0; i < numUnmixings; i++)
                        {
                            // Reset for each entry, so an entry whose Channel element is missing
                            // is stored under key 0.
                            int index = 0;
                            double[] coefficients = null;
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element && (reader.Name == "Channel"))
                                {
                                    index = int.Parse(reader.GetAttribute("Index"));
                                }
                                else if (reader.NodeType == XmlNodeType.Element && (reader.Name == "Coefficients"))
                                {
                                    // Coefficients are comma-separated invariant-culture numbers,
                                    // so "0.5,-1.25" becomes [0.5, -1.25].
                                    coefficients = reader.ReadString().Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                                    break;
                                }
                            }
                            Unmixing.Add(index, coefficients);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The method is async only to await the averages from STA.GetAsync; every number is
        /// written in invariant culture so Read parses it back the same way on any locale.
        /// </summary>
        public async Task Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("SDScore", SDScore.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("AmplitudeSD", AmplitudeSD.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("RSTD", RSTD.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Separability", Separability.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("IsoINN", IsoINN.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("IsoIBg", IsoIBg.ToString(CultureInfo.InvariantCulture));
            writer.WriteStartElement("Peaks");
            // Read uses this Count to decide how many Peak elements to consume, so it has to agree
            // with the number of Peak elements written below.
            writer.WriteAttributeString("Count", Peaks.Count.ToString());
            var sortedPeaks = Peaks.GetWithoutCutout();
            for (int i = 0; i < sortedPeaks.Count; i++)
            {
                writer.WriteStartElement("Peak");
                writer.WriteAttributeString("Time", sortedPeaks[i].TimeStamp.ToString());
                writer.WriteAttributeString("Amplitude", sortedPeaks[i].Amplitude.ToString(CultureInfo.InvariantCulture));
                // Include is written for every peak, so excluded peaks keep their flag through a
                // save and reload.
                writer.WriteAttributeString("Include", sortedPeaks[i].IncludePeak.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteElementString("NoiseStd", NoiseStd.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("RoiIndex", RoiIndex.ToString());
            // Roi writes its own child element here, and Read selects the concrete type from that
            // element's name; Roi must be set before calling Write.
            Roi.Write(writer);
            writer.WriteElementString("Tick", Tick.ToString());
            writer.WriteStartElement("STA");
            var stas = await STA.GetAsync();
            writer.WriteAttributeString("Count", stas.Count.ToString());
            foreach (var sta in stas)
            {
                writer.WriteStartElement("Average");
                writer.WriteAttributeString("Index", sta.Key.ToString());
                // Only the length of each average is written, not its values, which is why Read
                // rebuilds zero arrays.
                writer.WriteAttributeString("Count", sta.Value.Length.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteElementString("SourceSignalTick", SourceSignalTick.ToString());
            writer.WriteElementString("ChannelIndex", ChannelIndex.ToString());
            writer.WriteElementString("Row", Row.ToString());
            writer.WriteElementString("Column", Column.ToString());
            writer.WriteElementString("SNR", SNR.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Skewness", Skewness.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Kurtosis", Kurtosis.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("State", State.ToString());
            writer.WriteElementString("IcaIterations", IcaIterations.ToString());
            writer.WriteElementString("IcaConverged", IcaConverged.ToString());
            writer.WriteStartElement("Tags");
            writer.WriteAttributeString("Count", Tags.Count.ToString());
            foreach (string tag in Tags)
            {
                writer.WriteElementString("Tag", tag);
            }
            writer.WriteEndElement();
            writer.WriteStartElement("Unmixing");
            writer.WriteAttributeString("Count", Unmixing.Count.ToString());
            // Embedding is the length of the first coefficient array, or "0" when there are no
            // channels; Read does not use this attribute.
            if (Unmixing.Count > 0)
            {
                writer.WriteAttributeString("Embedding", Unmixing.Values.First().Length.ToString());
            }
            else
            {
                writer.WriteAttributeString("Embedding", "0");
            }
            foreach (var unmixing in Unmixing)
            {
                writer.WriteStartElement("Channel");
                writer.WriteAttributeString("Index", unmixing.Key.ToString());
                // Coefficients are joined with commas and no spaces, the form that Read splits on.
                string coefficients = string.Join(",", unmixing.Value.Select(x => x.ToString(CultureInfo.InvariantCulture)));
                writer.WriteElementString("Coefficients", coefficients);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            // Closes the NeuronUnit element opened at the start of Write.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Columns follow ToArray(index, false) field for field: ID is typed String while ToArray
        /// writes an 8-byte value for it, and IcaConverged is Int because ToArray stores it as 0 or
        /// 1.
        /// </summary>
        public static List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            return new List<Tuple<string, enRawDataType>>()
            {
                new Tuple<string, enRawDataType>("UnitIndex", enRawDataType.Int),
                new Tuple<string, enRawDataType>("ID", enRawDataType.String),
                new Tuple<string, enRawDataType>("ChannelIndex", enRawDataType.Int),
                new Tuple<string, enRawDataType>("Row", enRawDataType.Int),
                new Tuple<string, enRawDataType>("Column", enRawDataType.Int),
                new Tuple<string, enRawDataType>("RoiIndex", enRawDataType.Int),
                new Tuple<string, enRawDataType>("Tick", enRawDataType.Long),
                new Tuple<string, enRawDataType>("SourceSignalTick", enRawDataType.Long),
                new Tuple<string, enRawDataType>("SDScore", enRawDataType.Double),
                new Tuple<string, enRawDataType>("AmplitudeSD", enRawDataType.Double),
                new Tuple<string, enRawDataType>("RSTD", enRawDataType.Double),
                new Tuple<string, enRawDataType>("Separability", enRawDataType.Double),
                new Tuple<string, enRawDataType>("IsoINN", enRawDataType.Double),
                new Tuple<string, enRawDataType>("IsoIBg", enRawDataType.Double),
                new Tuple<string, enRawDataType>("NoiseStd", enRawDataType.Double),
                new Tuple<string, enRawDataType>("SNR", enRawDataType.Double),
                new Tuple<string, enRawDataType>("Skewness", enRawDataType.Double),
                new Tuple<string, enRawDataType>("Kurtosis", enRawDataType.Double),
                new Tuple<string, enRawDataType>("IcaConverged", enRawDataType.Int),
                new Tuple<string, enRawDataType>("IcaIterations", enRawDataType.Int)
            };
        }


        /// <summary>
        /// Adds NumTags and one column per tag, sorted with the same OrderBy that ToArray uses, so
        /// tags {"b","a"} give columns "Tag a" then "Tag b"; a unit's record lines up with these
        /// columns only when its tag count equals tags.Count.
        /// </summary>
        public static List<Tuple<string, enRawDataType>> GetH5DataTypeWithTags(List<string> tags)
        {
            List<Tuple<string, enRawDataType>> resultList= new List<Tuple<string, enRawDataType>>()
            {
                new Tuple<string, enRawDataType>("UnitIndex", enRawDataType.Int),
                new Tuple<string, enRawDataType>("ID", enRawDataType.String),
                new Tuple<string, enRawDataType>("ChannelIndex", enRawDataType.Int),
                new Tuple<string, enRawDataType>("Row", enRawDataType.Int),
                new Tuple<string, enRawDataType>("Column", enRawDataType.Int),
                new Tuple<string, enRawDataType>("RoiIndex", enRawDataType.Int),
                new Tuple<string, enRawDataType>("Tick", enRawDataType.Long),
                new Tuple<string, enRawDataType>("SourceSignalTick", enRawDataType.Long),
                new Tuple<string, enRawDataType>("SDScore", enRawDataType.Double),
                new Tuple<string, enRawDataType>("AmplitudeSD", enRawDataType.Double),
                new Tuple<string, enRawDataType>("RSTD", enRawDataType.Double),
                new Tuple<string, enRawDataType>("Separability", enRawDataType.Double),
                new Tuple<string, enRawDataType>("IsoINN", enRawDataType.Double),
                new Tuple<string, enRawDataType>("IsoIBg", enRawDataType.Double),
                new Tuple<string, enRawDataType>("NoiseStd", enRawDataType.Double),
                new Tuple<string, enRawDataType>("SNR", enRawDataType.Double),
                new Tuple<string, enRawDataType>("Skewness", enRawDataType.Double),
                new Tuple<string, enRawDataType>("Kurtosis", enRawDataType.Double),
                new Tuple<string, enRawDataType>("IcaConverged", enRawDataType.Int),
                new Tuple<string, enRawDataType>("IcaIterations", enRawDataType.Int),
                new Tuple<string, enRawDataType>("NumTags", enRawDataType.Int)
            };

            // OrderBy with no comparer uses the default string comparer, which is culture-aware,
            // so the column order and ToArray's order match only under the same culture.
            foreach (string tag in tags.OrderBy(x=>x))
            {
                resultList.Add(new Tuple<string, enRawDataType>("Tag "+ tag, enRawDataType.String));
            }

            return resultList;
        }

        /// <summary>
        /// BinaryWriter writes little-endian fixed-size values: 4-byte ints, 8-byte longs and
        /// doubles. Without tags the record is 4+8+16+16+80+8 = 132 bytes; with two tags it grows
        /// by 4 for the count and 8 per tag, giving 152.
        /// </summary>
        public byte[] ToArray(int index,bool includeTags)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {

                    writer.Write(index);
                    // Writes the 64-bit address of an unmanaged ANSI copy of the ID text, not the
                    // characters; ToObject reads the string back through that address.
                    writer.Write(Marshal.StringToHGlobalAnsi(ID.ToString().Trim()).ToInt64());
                    writer.Write(ChannelIndex);
                    writer.Write(Row);
                    writer.Write(Column);
                    writer.Write(RoiIndex);
                    writer.Write(Tick);
                    writer.Write(SourceSignalTick);
                    writer.Write(SDScore);
                    writer.Write(AmplitudeSD);
                    writer.Write(RSTD);
                    writer.Write(Separability);
                    writer.Write(IsoINN);
                    writer.Write(IsoIBg);
                    writer.Write(NoiseStd);
                    writer.Write(SNR);
                    writer.Write(Skewness);
                    writer.Write(Kurtosis);
                    // Convert.ToInt32 maps true to 1 and false to 0, which fills the Int column in
                    // the column list.
                    writer.Write(Convert.ToInt32(IcaConverged));
                    writer.Write(IcaIterations);
                    if (includeTags)
                    {
                        writer.Write(Tags.Count);
                        // Tags are sorted before writing so their order matches the "Tag" columns
                        // produced by GetH5DataTypeWithTags.
                        foreach (string tag in Tags.OrderBy(x => x))
                        {
                            // As with ID, each tag is stored as the address of an unmanaged ANSI
                            // copy of the trimmed text.
                            writer.Write(Marshal.StringToHGlobalAnsi(tag.Trim()).ToInt64());
                        }
                    }
                    writer.Flush();

                    // Flush pushes buffered bytes into the stream before the whole buffer is
                    // copied out.
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Fills this unit from a record laid out as ToArray writes it and returns the index stored
        /// in its first field; includeTags must match the value used to build the buffer, or the
        /// tag count is read from the wrong bytes.
        /// </summary>
        public int ToObject(byte[] buffer, int version, bool includeTags)
        {
            // Only layout 1 exists, and any other version is rejected before the buffer is
            // touched.
            if (version != 1)
                throw new ArgumentException("only version 1 is supported");
            int index = -1;
            using (MemoryStream stream = new MemoryStream(buffer))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    index = reader.ReadInt32();
                    // Reads 8 bytes as an address, reads an ANSI string there and parses it as a
                    // Guid; Guid.Parse throws if the text is not a Guid.
                    ID = Guid.Parse(Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
                    ChannelIndex = reader.ReadInt32();
                    Row = reader.ReadInt32();
                    Column = reader.ReadInt32();
                    RoiIndex = reader.ReadInt32();
                    Tick = reader.ReadInt64();
                    SourceSignalTick = reader.ReadInt64();
                    SDScore = reader.ReadDouble();
                    AmplitudeSD = reader.ReadDouble();
                    RSTD = reader.ReadDouble();
                    Separability = reader.ReadDouble();
                    IsoINN = reader.ReadDouble();
                    IsoIBg = reader.ReadDouble();
                    NoiseStd = reader.ReadDouble();
                    SNR = reader.ReadDouble();
                    Skewness = reader.ReadDouble();
                    Kurtosis = reader.ReadDouble();
                    // Convert.ToBoolean treats any nonzero value as true, so 1 and any other
                    // nonzero value both give true.
                    IcaConverged = Convert.ToBoolean(reader.ReadInt32());
                    IcaIterations = reader.ReadInt32();
                    if (includeTags)
                    {
                        int numTags = reader.ReadInt32();
                        Tags.Clear();
                        for (int i = 0; i < numTags; i++)
                        {
                            string tag = Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64()));
                            // Null or empty strings are dropped, so Tags can end up with fewer
                            // entries than numTags.
                            if(!string.IsNullOrEmpty(tag))
                                Tags.Add(tag);
                        }
                    }

                }
            }
            // The value returned is the first Int32 of the buffer, the same index that was passed
            // to ToArray.
            return index;
        }
    }
}
