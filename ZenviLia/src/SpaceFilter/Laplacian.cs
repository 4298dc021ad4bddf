/*
 * Produces a high-pass result. The block is copied and then smoothed in place with a Gaussian, and
 * each value becomes its original minus its smoothed value.
 */
using System;
using Branelor.DataStream;

namespace ZenviLia.SpaceFilter
{
    public class Laplacian : IFilter
    {
        private readonly Gaussian gaussian;

        public Laplacian(double sigma, BorderHandlingMethod bhand)
        {
            gaussian = new Gaussian(sigma, bhand);
        }

        public void Apply(DataBlock<double> source, IProgress<int> progress)
        {
            // The copy must be taken before smoothing, because the Gaussian pass overwrites
            // source.
            var unsmoothed = new DataBlock<double>(source);
            
            gaussian.Apply(source);
            source.ApplyToAll((x, i) => unsmoothed.Data[i] - x, null);
        }

        public void Apply(DataBlock<double> source)
        {
            Apply(source, null);
        }

        static private void ApplyStatic(DataBlock<double> data, double sigma = 1, BorderHandlingMethod bhand = BorderHandlingMethod.ConstantZero)
        {
            var f = new Laplacian(sigma, bhand);
            f.Apply(data);
        }
        
    }
}
