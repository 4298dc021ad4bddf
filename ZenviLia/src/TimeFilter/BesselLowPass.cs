/*
 * Bessel low-pass time filter that passes order and cutoff frequency to GenericTimeFilter.
 */
using Branelor.DspFilterNet;

namespace ZenviLia.TimeFilter
{
    public class BesselLowPass : GenericTimeFilter
    {
        public BesselLowPass(int order, double frequency) : base(FamilyType.Bessel, FilterType.Lowpass,
            new ParamsNet { Order = order, Frequency = frequency })
        {
    
        }
    }
}
