/*
 * Butterworth band-pass time filter that passes order, frequency and bandwidth in hertz to
 * GenericTimeFilter.
 */
using Branelor.DspFilterNet;

namespace ZenviLia.TimeFilter
{
    public class ButterBandPass : GenericTimeFilter
    {
        public ButterBandPass(int order, double frequency, double bandwidth) : base(FamilyType.Butterworth, FilterType.Bandpass,
            new ParamsNet { Order = order, Frequency = frequency, BandwidthHz = bandwidth })
        {
        }
    }
}
