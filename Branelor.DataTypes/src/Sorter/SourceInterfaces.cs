using System.Collections.Generic;
using System.Threading.Tasks;

namespace Branelor.DataTypes.Sorter
{
    /// <summary>
    /// Source of the signal of a neuron unit.
    /// </summary>
    public interface ISourceSignalSource
    {
    }

    /// <summary>
    /// Source of the spike-triggered averages of a neuron unit, keyed by channel.
    /// </summary>
    public interface IStaSignalSource
    {
        void Add(int channel, double[] sta);

        Task<Dictionary<int, double[]>> GetAsync();
    }

    /// <summary>
    /// Source of the peaks of a neuron unit.
    /// </summary>
    public interface IPeakCutoutSource
    {
        int Count { get; }

        List<SourcePeak> GetWithoutCutout();

        void Set(List<SourcePeak> peaks, long tick, bool applyCurrentThreshold = false);
    }
}
