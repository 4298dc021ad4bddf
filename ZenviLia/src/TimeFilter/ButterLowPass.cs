/*
 * Butterworth low-pass time filter that passes order and cutoff frequency to GenericTimeFilter.
 */
using Branelor.DspFilterNet;

namespace ZenviLia.TimeFilter
{
    public class ButterLowPass : GenericTimeFilter
    {
        public ButterLowPass(int order, double frequency) : base(FamilyType.Butterworth, FilterType.Lowpass,
            new ParamsNet { Order = order, Frequency = frequency })
        {
        }
    }
}
