/*
 * Bessel high-pass time filter that passes order and cutoff frequency to GenericTimeFilter.
 */
using Branelor.DspFilterNet;

namespace ZenviLia.TimeFilter
{
    public class BesselHighPass : GenericTimeFilter
    {
        public BesselHighPass(int order, double frequency) : base(FamilyType.Bessel, FilterType.Highpass,
            new ParamsNet { Order = order, Frequency = frequency })
        {
        }
    }
}
