/*
 * Builds a random three-dimensional test block: uniform noise, plus a sine pattern over the first
 * two axes whose amplitude varies with the third, plus a Gaussian bump added at every index of the
 * first axis.
 */
using Branelor.DataStream;

namespace ZenviLia
{
    public static class Utils
    {
        public static DataBlock<double> GenTestData(int dim0, int dim1, int dim2)
        {
            var data = new double[dim0 * dim1 * dim2];
            var rand = new System.Random();

            var baselineNoise = 100.0;
            // Noise lies in [0, 99.9], since Next(1000) gives 0 to 999.
            for (var i = 0; i < data.Length; i++)
                data[i] = (rand.Next(1000) * baselineNoise) / 1000;

            for (var k = 0; k < dim2; k++)
            {
                var amplitude = baselineNoise * System.Math.Sin(2 * System.Math.PI * k / (1.0 * dim1)) + 1;
                for (var j = 0; j < dim1; j++)
                    for (var i = 0; i < dim0; i++)
                        data[i * dim1 * dim2 + j * dim2 + k] += amplitude * System.Math.Sin(2 * System.Math.PI * (i / (1.0 * dim0) + j / (1.0 * dim1))) + 1;
            }

            var kernel = FilterMath.GenerateGaussianKernel2D(1);
            // The sigma-1 kernel is 9x9 and is placed at indices 5 to 13, so dim1 and dim2 need at
            // least 14.
            for (var i = 0; i < kernel.GetLength(0); i++)
                for (var j = 0; j < kernel.GetLength(1); j++)
                    for (var k = 0; k < dim0; k++)
                        data[k * dim1 * dim2 + (i + 5) * dim2 + (j + 5)] += 10 * kernel[i, j] * baselineNoise;

            // GenericTimeFilter reads a Tick of 40 as 25000 Hz.
            return new DataBlock<double>(ref data, new[] { dim0, dim1, dim2 }, new DataBlockMeta {Tick = 40});
        }
    }
}
