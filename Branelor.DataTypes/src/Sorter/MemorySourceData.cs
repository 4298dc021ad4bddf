using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Branelor.DataTypes.Sorter
{
    /// <summary>
    /// Data source for signals directly stored in memory.
    /// </summary>
    [Serializable]
    public class MemorySignalSource : ISourceSignalSource
    {
        /// <summary>
        /// Complete, memory-stored signal able to return to.
        /// </summary>
        public double[] SourceSignal { get; set; }

        /// <summary>
        /// Gets the tick in nanoseconds.
        /// </summary>
        public long Tick { get; private set; }
        
        /// <summary>
        /// Gets the number of values in the the signal.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Gets the signal's duration in nanoseconds.
        /// </summary>
        public long Duration { get { return Tick * Count; } }

        /// <summary>
        /// Returns signal as array (awaitable).
        /// </summary>
        /// <returns>Signal.</returns>
        public Task<double[]> GetAsync()
        {
            // The stored array itself is returned, so callers see and change the same data.
            return Task.FromResult(SourceSignal);
        }

        /// <summary>
        /// Sets signal and tick duration for this source.
        /// </summary>
        /// <param name="signal">Signal vector.</param>
        /// <param name="tick">Tick in nanoseconds.</param>
        public void Set(double[] signal, long tick)
        {
            SourceSignal = signal;
            Tick = tick;
            // Count is taken at Set time; Clear nulls the signal but leaves Count and Duration as
            // they were.
            Count = signal.Length;
        }

        /// <summary>
        /// Releases memory by setting signal to null.
        /// </summary>
        public void Clear()
        {
            SourceSignal = null;
        }
    }

    /// <summary>
    /// Data source for spike-triggered averages directly stored in memory.
    /// </summary>
    [Serializable]
    public class MemoryStaSource : IStaSignalSource
    {
        private Dictionary<int, double[]> stas;
        private Dictionary<int, double> maxAbs;

        /// <summary>
        /// Gets the tick in nanoseconds.
        /// </summary>
        public long Tick { get; private set; }

        /// <summary>
        /// Gets length of a mean in nanoseconds.
        /// </summary>
        public long StaWidth { get; private set; }

        /// <summary>
        /// Gets the number of samples in the mean.
        /// </summary>
        public int NumSamples { get; private set; }
        
        /// <summary>
        /// Gets the number of STAs in this source.
        /// </summary>
        public int Count { get { return stas.Count; } }

        /// <summary>
        /// Creates a new instance of ::MemoryStaSource, which 
        /// provides the means to store spike-triggered averages in memory.
        /// </summary>
        public MemoryStaSource()
        {
            stas = new Dictionary<int, double[]>();
            maxAbs = new Dictionary<int, double>();
        }

        /// <summary>
        /// Gets the keys/channel IDs that identify the STAs.
        /// </summary>
        /// <returns>Enumerable containing all keys/channel IDs.</returns>
        public IEnumerable<int> GetKeys() {
            return stas.Keys;
        }

        /// <summary>
        /// Gets the STAs in the source (awaitable).
        /// </summary>
        /// <returns>STAs.</returns>
        public Task<Dictionary<int, double[]>> GetAsync() {
            return Task.FromResult(stas);
        }

        /// <summary>
        /// Gets the maximum absolute value for each STA contributing to thsi source.
        /// </summary>
        /// <returns>Dictionary with maximum absolute value for each channel.</returns>
        public Dictionary<int, double> GetAbsoluteMaximum() {
            return maxAbs;
        }

        /// <summary>
        /// Sets STAs and tick duration for this source.
        /// </summary>
        /// <param name="stas">STAs.</param>
        /// <param name="tick">Tick in nanoseconds.</param>
        public void Set(Dictionary<int, double[]> stas, long tick)
        {
            this.stas = stas;
            Tick = tick;
            if (stas.Count > 0) {
                // All STAs are taken to have the length of the first one; with no STAs, NumSamples
                // and StaWidth keep their old values.
                NumSamples = stas.Values.First().Length;
                StaWidth = Tick * NumSamples;
            }
            // Max throws on an empty STA array, so every STA must hold at least one value.
            maxAbs = stas.ToDictionary(x => x.Key, x => x.Value.Select(Math.Abs).Max());
        }

        /// <summary>
        /// Adds the specified STA to this source.
        /// </summary>
        /// <param name="channel">Channel ID.</param>
        /// <param name="sta">STA.</param>
        /// <remarks>This overwrites existing STAs.</remarks>
        public void Add(int channel, double[] sta)
        {
            // Replaces any STA already stored for the channel, and keeps maxAbs matching it.
            stas[channel] = sta;
            maxAbs[channel] = sta.Select(Math.Abs).Max();
        }

        /// <summary>
        /// Releases memory.
        /// </summary>
        public void Clear()
        {
            stas.Clear();
            maxAbs.Clear();
        }
    }

    /// <summary>
    /// Data source for peaks found in a signal directly stored in memory.
    /// </summary>
    [Serializable]
    public class MemoryPeakSource : IPeakCutoutSource
    {
        private List<SourcePeak> peaks;
        /// <summary>
        /// MaxValue lets every peak pass until a lower threshold is set.
        /// </summary>
        private double threshold = double.MaxValue;

        /// <summary>
        /// Gets the tick in nanoseconds.
        /// </summary>
        public long Tick { get; private set; }

        /// <summary>
        /// Gets length of a cutout in nanoseconds.
        /// </summary>
        public long CutoutWidth { get; private set; }

        /// <summary>
        /// Gets the number of samples in the cutout.
        /// </summary>
        public int NumSamples { get; private set; }

        /// <summary>
        /// Gets the number of peaks in this source.
        /// </summary>
        public int Count { get { return peaks.Count; } }

        /// <summary>
        /// Gets/sets the cutoff threshold.
        /// </summary>
        public double Threshold { 
            get {
                return threshold;
            }
            set {
                threshold = value;
                // Changing the threshold updates IncludePeak on all stored peaks at once.
                ApplyThreshold();
            }
        }

        /// <summary>
        /// Creates a new instance of <see cref="MemoryPeakSource" />, which 
        /// provides the means to store peaks in memory.
        /// </summary>
        public MemoryPeakSource()
        {
            peaks = new List<SourcePeak>();
        }

        /// <summary>
        /// Gets the peaks in the source.
        /// </summary>
        /// <returns>Peaks.</returns>
        public List<SourcePeak> GetWithoutCutout()
        {
            return peaks;
        }

        /// <summary>
        /// Gets the peaks in the source (awaitable).
        /// </summary>
        /// <returns>Peaks.</returns>
        public Task<List<SourcePeak>> GetWithCutoutAsync() {
            // Returns the stored list itself, same as GetWithoutCutout.
            return Task.FromResult(peaks);
        }

        /// <summary>
        /// Sets peaks and tick duration for this source.
        /// </summary>
        /// <param name="peaks">Peaks.</param>
        /// <param name="tick">Tick in nanoseconds.</param>
        /// <param name="applyCurrentThreshold">Flag specifying whether the new peaks will be included according to the current threshold (true) or the previous threshold should be retained (false).</param>
        public void Set(List<SourcePeak> peaks, long tick, bool applyCurrentThreshold = false)
        {
            this.peaks = peaks;
            Tick = tick;

            // Only the first peak is checked; the rest are taken to have cutouts of the same
            // length.
            if (peaks.Count > 0 && peaks[0].Cutout != null) {
                NumSamples = peaks[0].Cutout.Length;
                CutoutWidth = NumSamples * Tick;
            }
            if (applyCurrentThreshold) {
                ApplyThreshold();
            } else {
                // Adjust the current threshold to include all from the specified peaks
                threshold = peaks.Where(x=>x.IncludePeak).Select(x=>x.Amplitude).DefaultIfEmpty(double.MaxValue).Max();
            }
        }

        /// <summary>
        /// Applies the cutoff threshold.
        /// </summary>
        private void ApplyThreshold() {
            foreach (var peak in peaks) {
                // Amplitudes equal to the threshold are kept.
                peak.IncludePeak = peak.Amplitude <= threshold;
            }
        }

        /// <summary>
        /// Releases memory.
        /// </summary>
        public void Clear()
        {
            peaks.Clear();
            // Reset so the next peaks are not filtered by an old threshold.
            threshold = double.MaxValue;
        }
    }

}
