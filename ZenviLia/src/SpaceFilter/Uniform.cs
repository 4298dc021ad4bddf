/*
 * Separable box filter with 2*size+1 equal weights, applied along both spatial axes.
 */
using Branelor.DataStream;

namespace ZenviLia.SpaceFilter
{
    public class Uniform : GenericSpaceFilter
    {
        /// <summary>
        /// Size 1 gives three taps of 1/3, size 0 a single tap of 1, and a negative size throws.
        /// </summary>
        public Uniform(int size, BorderHandlingMethod bhand) : base(bhand, FilterMath.GenerateUniformKernel1D(size))
        {
        }

        static private void ApplyStatic(DataBlock<double> data, int size = 1, BorderHandlingMethod bhand = BorderHandlingMethod.ConstantZero)
        {
            var f = new Uniform(size, bhand);
            f.Apply(data);
        }
    }
}
