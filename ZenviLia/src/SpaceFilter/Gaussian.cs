/*
 * Separable Gaussian smoothing: a normalized 1D Gaussian kernel handed to GenericSpaceFilter.
 */
using Branelor.DataStream;

namespace ZenviLia.SpaceFilter
{
    public class Gaussian : GenericSpaceFilter
    {
        /// <summary>
        /// Sigma 1 yields 2*4+1 = 9 taps; sigma &lt;= 0 throws ArgumentException.
        /// </summary>
        public Gaussian(double sigma, BorderHandlingMethod bhand) : base(bhand, FilterMath.GenerateGaussianKernel1D(sigma))
        {
        }

        public static void ApplyStatic(DataBlock<double> data, double sigma = 1, BorderHandlingMethod bhand = BorderHandlingMethod.ConstantZero)
        {
            var f = new Gaussian(sigma, bhand);
            f.Apply(data);
        }
    }
}
