using System;

namespace Branelor.DataTypes.Sorter
{
    /// <summary>
    /// This class holds all the data associated with a spike's origin.
    /// </summary>
    [Serializable]
    public class SourceSpike
    {
        public int ClusterID { get; set; }
        public Peak Peak { get; set; }
        public double[] Cutout { get; set; }
        public long Tick { get; set; }
    }

    /// <summary>
    /// This class bundles a peak time and amplitude.
    /// </summary>
    [Serializable]
    public class Peak
    {
        public Peak(long timeStamp, double amplitude) {
            TimeStamp = timeStamp;
            Amplitude = amplitude;
        }
        public long TimeStamp { get; }
        public double Amplitude { get; }
    }

    /// <summary>
    /// This class encapsulates all information about a spike's origin that is based on the original, full resolution signal.
    /// </summary>
    [Serializable]
    public class SourcePeak : Peak
    {
        public SourcePeak(long timeStamp, double amplitude, bool include = true) : base(timeStamp, amplitude) {
            Cutout = null;
            IncludePeak = include;
        }
        public SourcePeak(long timeStamp, double amplitude, double[] cutout, bool include = true) : base(timeStamp, amplitude) {
            Cutout = cutout;
            IncludePeak = include;
        }
        public double[] Cutout { get; set; }
        /// <summary>
        /// Only code in this assembly can change it, for example through MemoryPeakSource's
        /// threshold.
        /// </summary>
        public bool IncludePeak { get; internal set; }
    }
}
