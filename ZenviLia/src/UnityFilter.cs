/*
 * Identity space filter: the kernel [0, 1, 0] with zero borders leaves each value unchanged.
 */
using ZenviLia.SpaceFilter;

namespace ZenviLia
{
    public class UnityFilter : GenericSpaceFilter
    {
        public UnityFilter() : base(BorderHandlingMethod.ConstantZero, new double[]{0, 1, 0})
        {
     
        }
    }
}
