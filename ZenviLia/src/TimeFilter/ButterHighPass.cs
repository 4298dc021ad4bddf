/*
 * Butterworth high-pass time filter that passes order and cutoff frequency to GenericTimeFilter.
 */
using Branelor.DspFilterNet;

namespace ZenviLia.TimeFilter
{
    public class ButterHighPass : GenericTimeFilter
    {
        public ButterHighPass(int order, double frequency) : base(FamilyType.Butterworth, FilterType.Highpass,
            new ParamsNet {Order = order, Frequency = frequency})
        {
        }
    }

}
