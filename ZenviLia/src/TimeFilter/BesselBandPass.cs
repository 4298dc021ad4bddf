/*
 * Bessel band-pass time filter that passes order, frequency and bandwidth in hertz to
 * GenericTimeFilter.
 */
using Branelor.DspFilterNet;

namespace ZenviLia.TimeFilter
{
    public class BesselBandPass : GenericTimeFilter
    {
        public BesselBandPass(int order, double frequency, double bandwidth) : base(FamilyType.Bessel, FilterType.Bandpass,
            new ParamsNet { Order = order, Frequency = frequency, BandwidthHz = bandwidth })
        {
        }
    }
}
