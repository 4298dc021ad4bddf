using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenviLia
{
    /// <summary>
    ///     Static class with filtering helper methods.
    /// </summary>
    public class FilterMath
    {
        /// <summary>
        ///     Calculate sum of all members in array.
        /// </summary>
        /// <param name="array">2D input array</param>
        /// <returns>sum of all elements in the array</returns>
        public static double Sum(double[,] array)
        {
            // Accumulates in double, so large arrays do not wrap; an empty array gives 0.
            var rows = array.GetLength(0);
            var cols = array.GetLength(1);
            var sum = 0.0;
            for(var i = 0; i < rows; i++)
            for(var j = 0; j < cols; j++)
                sum += array[i, j];
            return sum;
        }

        /// <summary>
        ///     Calculate sum of all members in array.
        /// </summary>
        /// <param name="array">2D input array</param>
        /// <returns>sum of all elements in the array</returns>
        public static double Sum(short[,] array)
        {
            var rows = array.GetLength(0);
            var cols = array.GetLength(1);
            // Short values are widened to double before adding, so the sum cannot overflow the
            // short range.
            var sum = 0.0;
            for (var i = 0; i < rows; i++)
                for (var j = 0; j < cols; j++)
                    sum += array[i, j];
            return sum;
        }

        /// <summary>
        ///     Calculate sum of all members in array.
        /// </summary>
        /// <param name="array">1D input array</param>
        /// <returns>sum of all elements in the array</returns>
        public static double Sum(double[] array)
        {
            var length = array.Length;
            var sum = 0.0;
            // An empty array returns 0, which makes Mean divide 0 by 0 and yield NaN.
            for(var i = 0; i < length; i++) sum += array[i];
            return sum;
        }

        /// <summary>
        ///     Calculate sum of all members in array.
        /// </summary>
        /// <param name="array">1D input array</param>
        /// <returns>sum of all elements in the array</returns>
        public static double Sum(short[] array)
        {
            var length = array.Length;
            double sum = 0;
            for (var i = 0; i < length; i++) sum += array[i];
            return sum;
        }

        /// <summary>
        ///     Count number of members with state true
        /// </summary>
        /// <param name="array">1D input array of bool</param>
        /// <returns>number of elements set to true</returns>
        public static double Sum(bool[] array)
        {
            var length = array.Length;
            double sum = 0;
            // Returns a double count so it can feed straight into double aggregations such as
            // TimeSum.
            for (var i = 0; i < length; i++) sum += array[i] ? 1 : 0;
            return sum;
        }

        /// <summary>
        ///     Invert signs of all members in an 1D array.
        /// </summary>
        /// <param name="array">1D input array</param>
        public static void InvertInplace(ref double[] array)
        {
            // Works in place on the caller's array; the ref modifier is not needed for that.
            for (var i = 0; i < array.Length; i++) array[i] = -array[i];
        }

        /// <summary>
        ///     Invert signs of all members in an 1D array.
        /// </summary>
        /// <param name="array">1D input array</param>
        public static void InvertInplace(ref short[] array)
        {
            // Negating short.MinValue (-32768) wraps back to -32768 after the cast, because +32768
            // does not fit in a short.
            for (var i = 0; i < array.Length; i++) array[i] = (short)-array[i];
        }

        /// <summary>
        ///     Flatten 2D array to 1D array
        /// </summary>
        /// <param name="array">2D input array</param>
        /// <returns></returns>
        public static double[] Flatten(double[,] array)
        {
            var x = array.GetLength(0);
            var y = array.GetLength(1);
            var flat = new double[x * y];
            for(var i = 0; i < x; i++)
            for(var j = 0; j < y; j++)
                flat[i * y + j] = array[i, j];
            return flat;
        }

        /// <summary>
        ///     Flatten 2D to 1D array
        /// </summary>
        /// <param name="array">2D input array</param>
        /// <returns></returns>
        public static short[] Flatten(short[,] array)
        {
            var x = array.GetLength(0);
            var y = array.GetLength(1);
            var flat = new short[x * y];
            for (var i = 0; i < x; i++)
                for (var j = 0; j < y; j++)
                    flat[i * y + j] = array[i, j];
            return flat;
        }

        /// <summary>
        ///     Calculate mean of 2D array
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static double Mean(double[,] array) => Sum(array) / array.Length;

        /// <summary>
        ///     Calculate mean of 2D array
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static double Mean(short[,] array) => Sum(array) / array.Length;

        /// <summary>
        ///     Calculate mean of 1D array
        /// </summary>
        /// <param name="array">1D input array</param>
        /// <returns></returns>
        public static double Mean(double[] array) => Sum(array) / array.Length;

        /// <summary>
        ///     Calculate mean of 1D array
        /// </summary>
        /// <param name="array">1D input array</param>
        /// <returns></returns>
        public static double Mean(short[] array) => Sum(array) / array.Length;

        /// <summary>
        ///     Calculate standard devioation of 1D array
        /// </summary>
        /// <param name="array">1D input array</param>
        /// <returns></returns>
        public static double Std(double[] array)
        {
            var mean = Mean(array);
            var sum = 0.0;
            for(var i = 0; i < array.Length; i++)
            {
                var d = array[i] - mean;
                sum += d * d;
            }
            // Population deviation (divides by N, not N-1). For {1,3}: mean 2, squared deviations
            // 1+1, sqrt(2/2) = 1.
            return Math.Sqrt(sum / array.Length);
        }

        /// <summary>
        ///     Calculate standard deviation of 1D array
        /// </summary>
        /// <param name="array"></param>
        /// <param name="mean"></param>
        /// <returns></returns>
        public static double Std(double[] array, double mean)
        {
            var sum = 0.0;
            for (var i = 0; i < array.Length; i++)
            {
                var d = array[i] - mean;
                sum += d * d;
            }
            // The caller supplies the mean, which saves one pass; a wrong mean gives a larger
            // result, not an error.
            return Math.Sqrt(sum / array.Length);
        }

        /// <summary>
        ///     Calculate standard deviation of 1 D array
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static double Std(short[] array)
        {
            var d = Array.ConvertAll(array, x => (double)x);
            return Std(d);
        }

        /// <summary>
        ///     Calculate median of an indexable list
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static double Median(IList<double> list)
        {
            // OrderBy is lazy and ElementAt walks the ordered sequence, so the sort is repeated
            // for each ElementAt call.
            var listOrdered = list.OrderBy(numbers => numbers);
            int mid;
            if(list.Count % 2 == 0)
            {
                mid = list.Count / 2;
                // Even count averages the two middle values: {1,2,3,4} gives mid=2 and (2+3)/2 =
                // 2.5. An empty list throws here because ElementAt(-1) is out of range.
                return (listOrdered.ElementAt(mid - 1) + listOrdered.ElementAt(mid)) / 2;
            }
            var midPoint = list.Count / 2.0;
            // Odd count: 5/2.0 = 2.5 rounds away from zero to 3, so the index is 2, the centre
            // element.
            midPoint = Math.Round(midPoint, MidpointRounding.AwayFromZero);
            return listOrdered.ElementAt((int)(midPoint - 1));
        }

        /// <summary>
        ///     Calculate median of an indexable list
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static short Median(IList<short> list)
        {
            var listOrdered = list.OrderBy(numbers => numbers);
            int mid;
            if (list.Count % 2 == 0)
            {
                mid = list.Count / 2;

                // Integer division truncates toward zero: the middle pair {2,3} averages to 2, and
                // {-3,-2} averages to -2.
                return (short)((listOrdered.ElementAt(mid - 1) + listOrdered.ElementAt(mid)) / 2);
            }
            var midPoint = list.Count / 2.0;
            midPoint = Math.Round(midPoint, MidpointRounding.AwayFromZero);
            return listOrdered.ElementAt((int)(midPoint - 1));
        }

        /// <summary>
        ///     Calculate median of an array
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static double Median(double[] array)
        {
            return Median(array.ToList());
        }

        /// <summary>
        ///     Calculate median of an array
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static short Median(short[] array)
        {
            return Median(array.ToList());
        }

        /// <summary>
        ///     Calculates the Median absolute deviation (MAD)
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static double MedianAbsoluteDeviation(double[] array)
        {
            var median = Median(array);
            // MAD is the median of |x - median|. For {1,2,3,4,100}: median 3, deviations
            // {2,1,0,1,97}, MAD 1.
            return Median(Abs(Subtract(array, median)));
        }

        /// <summary>
        ///     Calculates the Median absolute deviation (MAD)
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static double MedianAbsoluteDeviation(short[] array)
        {
            var median = Median(array);
            // Subtract(short[], double) casts each difference back to short, so a fractional
            // median is truncated before Abs is taken.
            return Median(Abs(Subtract(array, median)));
        }


        /// <summary>
        ///     Calculate convolution of 2D arrays
        /// </summary>
        /// <param name="sourceData">2D array with input data</param>
        /// <param name="kernel">2D array with input data</param>
        /// <returns></returns>
        public static double[,] Convolve2D(double[,] sourceData, double[,] kernel)
        {
            var rows = sourceData.GetLength(0);
            var cols = sourceData.GetLength(1);
            var kernelRows = kernel.GetLength(0);
            var kernelCols = kernel.GetLength(1);
            // Assumes odd kernel sizes. With an even size, part of the kernel is never used.
            var kernelMidRow = (kernelRows - 1) / 2;
            var kernelMidCol = (kernelCols - 1) / 2;
       
            // Border cells within half a kernel width of the edge are never written and stay 0.
            var filteredData = new double[rows, cols];

            // Only interior points are computed, so indexing never leaves sourceData.
            for(var i = kernelMidRow; i < rows - kernelMidRow; i++)
            for(var j = kernelMidCol; j < cols - kernelMidCol; j++)
            {
                var sum = 0.0;
                for(var k = -kernelMidRow; k <= kernelMidRow; k++)
                for (var l = -kernelMidCol; l <= kernelMidCol; l++)
                    sum += sourceData[i + k, j + l] * kernel[k + kernelMidRow, l + kernelMidCol];
                filteredData[i, j] = sum;
            }
            return filteredData;
        }

        /// <summary>
        ///     Calculate convolution of 1D array
        /// </summary>
        /// <param name="sourceData">1D array with input data</param>
        /// <param name="kernel">1D array with kernel data</param>
        /// <returns></returns>
        public static double[] Convolve1D(double[] sourceData, double[] kernel)
        {
            if(kernel.Length % 2 == 0)
                throw new ArgumentException("Kernel must be uneven");
            var cols = sourceData.Length;
            var kernelCols = kernel.Length;
            var kernelMid = (kernelCols - 1) / 2;

            // Attention: Neglects border effects for simplicity
            var filteredData = new double[cols - 2 * kernelMid];
  
            for (var j = kernelMid; j < cols - kernelMid; j++)
            {
                var sum = 0.0;
                for (var l = -kernelMid; l <= kernelMid; l++)
                    sum += sourceData[j + l] * kernel[l + kernelMid];
                filteredData[j - kernelMid] = sum;
            }

            return filteredData;
        }

        /// <summary>
        ///     Generate 2D scalable Gaussian kernel
        /// </summary>
        /// <param name="sigma">
        /// Standard deviation of distribution
        /// Also defines width of Kernel = 2 * floor(4*sigma) + 1
        /// </param>
        /// <returns></returns>
        public static double[,] GenerateGaussianKernel2D(double sigma)
        {
            if (sigma <= 0)
                throw new ArgumentException("sigma of the Gaussian must be greater zero");

            // sigma=1 gives floor(4)=4, a 9x9 kernel that reaches four sigma either side of the
            // centre.
            var kernelSize = 2 * (int)(sigma * 4) + 1; // Ensures always uneven
            var kernelMid = (int) (sigma * 4);
            var kernel = new double[kernelSize, kernelSize];

            var sum = 0.0;
            var sigmaSquared = sigma * sigma;
            for(var x = 0; x < kernelSize; x++)
            {
                for(var y = 0; y < kernelSize; y++)
                {
                    // (x-kernelMid) is an int product, promoted to double before the division by
                    // sigmaSquared.
                    var kernelValue = Math.Exp((-0.5) * ((x - kernelMid) * (x - kernelMid) + (y - kernelMid) * (y - kernelMid)) / sigmaSquared);
                    kernel[x, y] = kernelValue;
                    sum += kernelValue;
                }
            }

            // Normalize kernel so that sum of values is one
            for(var x = 0; x < kernelSize; x++)
                for(var y = 0; y < kernelSize; y++)
                    kernel[x, y] = kernel[x, y] / sum;

            return kernel;
        }

        /// <summary>
        ///     Generate scalable 1D Gaussian kernel
        /// </summary>
        /// <param name="sigma">
        /// Standard deviation of distribution
        /// Also defines width of Kernel = 2 * floor(4*sigma) + 1
        /// </param>
        /// <returns></returns>
        public static double[] GenerateGaussianKernel1D(double sigma)
        {
            if (sigma <= 0)
                throw new ArgumentException("sigma of the Gaussian must be greater zero");

            // sigma=0.5 gives 2*2+1 = 5 taps; sigma below 0.25 gives a single tap, which turns the
            // filter into an identity.
            var kernelSize = 2*(int) (sigma * 4) + 1; // Ensures always uneven
           
            var kernelMid = (int)(sigma * 4);
            var kernel = new double[kernelSize];

            var sum = 0.0;
            var sigmaSquared = sigma * sigma;

            for(var x = 0; x < kernelSize; x++)
            {
                var kernelValue = Math.Exp((-0.5) * ((x - kernelMid) * (x - kernelMid)) / sigmaSquared);
                kernel[x] = kernelValue;
                sum += kernelValue;
            }

            // Normalize kernel so that sum of values is one
            for(var x = 0; x < kernelSize; x++)
                kernel[x] /= sum;

            return kernel;
        }

        /// <summary>
        ///     Generate a 2D array of a uniform kernel.
        ///     All properties of the kernel are uneven.
        ///     Kernel Width = 2*size + 1
        /// </summary>
        /// <param name="size">
        ///     Size of the kernel in given direction
        /// </param>
        /// <returns></returns>
        public static double[,] GenerateUniformKernel2D(int size)
        {
            if(size < 0)
                throw new ArgumentException("size of the uniform distribution must be greater zero");
            // size is the half-width. size=1 gives a 3-wide kernel; size=0 gives a 1-wide identity
            // kernel.
            size = size * 2 + 1;
      
            var kernel = new double[size, size];
            // Every cell gets 1/(width*width), so the weights sum to 1 and the filter preserves
            // the mean.
            var normFactor = (double)size * size;

            for (var i = 0; i < size; i++)
                for (var j = 0; j < size; j++)
                    kernel[i, j] = 1.0 / normFactor;

            return kernel;
        }

        /// <summary>
        ///     Generate a 1D array of a uniform kernel.
        ///     All properties of the kernel are uneven.
        ///     Kernel Width = 2*size + 1
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static double[] GenerateUniformKernel1D(int size)
        {
            if (size < 0)
                throw new ArgumentException("size of the uniform distribution must be greater zero");
            size = size * 2 + 1;

            var kernel = new double[size];
            // size=2 gives 5 taps, each 0.2.
            var normFactor = (double)size;

            for(var i = 0; i < size; i++)
                kernel[i] = 1.0 / normFactor;

            return kernel;
        }

        /// <summary>
        ///     Calculate maximum of 1D array
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static double Max(double[] data)
        {
            // An empty array throws IndexOutOfRangeException. NaN entries pass through Math.Max
            // and become the result.
            var max = data[0];
            for(var i = 0; i < data.Length; i++)
                max = Math.Max(max, data[i]);
            return max;
        }

        /// <summary>
        ///     Calculate maximum of 1D array
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static short Max(short[] data)
        {
            var max = data[0];
            for (var i = 0; i < data.Length; i++)
                max = Math.Max(max, data[i]);
            return max;
        }

        /// <summary>
        ///     Calculate minimum of 1D array
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static double Min(double[] data)
        {
            var min = data[0];
            for(var i = 0; i < data.Length; i++)
                min = Math.Min(min, data[i]);
            return min;
        }

        /// <summary>
        ///     Calculate minimum of 1D array
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static short Min(short[] data)
        {
            var min = data[0];
            for (var i = 0; i < data.Length; i++)
                min = Math.Min(min, data[i]);
            return min;
        }

        /// <summary>
        ///     Determine index of maximum argument in array
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int ArgMax(double[] data)
        {
            // With ties, the first index of the maximum is kept because the comparison is strict.
            // An empty array throws.
            double maxValue = data[0];
            var maxArg = 0;
            for(var i = 0; i < data.Length; i++)
            {
                var d = data[i];
                if(d > maxValue)
                {
                    maxValue = d;
                    maxArg = i;
                }
            }
            return maxArg;
        }

        /// <summary>
        ///     Determine index of maximum argument in array
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int ArgMax(short[] data)
        {
            short maxValue = data[0];
            var maxArg = 0;
            for (var i = 0; i < data.Length; i++)
            {
                var d = data[i];
                if (d > maxValue)
                {
                    maxValue = d;
                    maxArg = i;
                }
            }
            return maxArg;
        }

        /// <summary>
        ///     Determine index of maximum argument in array
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <returns></returns>
        public static int ArgMax(double[] data, int start, int stop)
        {
            // Searches the half-open range [start, stop). start must be a valid index even when
            // the range is empty.
            double maxValue = data[start];
            var maxArg = start;
            for (var i = start; i < stop; i++)
            {
                var d = data[i];
                if (d > maxValue)
                {
                    maxValue = d;
                    maxArg = i;
                }
            }
            return maxArg;
        }

        /// <summary>
        ///     Determine index of maximum argument in array
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <returns></returns>
        public static int ArgMax(short[] data, int start, int stop)
        {
            short maxValue = data[start];
            var maxArg = start;
            for (var i = start; i < stop; i++)
            {
                var d = data[i];
                if (d > maxValue)
                {
                    maxValue = d;
                    maxArg = i;
                }
            }
            return maxArg;
        }

        /// <summary>
        ///     Determine index of minimum arguent in array
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int ArgMin(double[] data)
        {
            // With ties, the first index of the minimum is kept because the comparison is strict.
            double minValue = data[0];
            var minArg = 0;
            for(var i = 0; i < data.Length; i++)
            {
                var d = data[i];
                if(d < minValue)
                {
                    minValue = d;
                    minArg = i;
                }
            }
            return minArg;
        }

        /// <summary>
        ///     Determine index of minimum arguent in array
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int ArgMin(short[] data)
        {
            short minValue = data[0];
            var minArg = 0;
            for (var i = 0; i < data.Length; i++)
            {
                var d = data[i];
                if (d < minValue)
                {
                    minValue = d;
                    minArg = i;
                }
            }
            return minArg;
        }

        /// <summary>
        ///     Determine index of mimimum argument in array
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <returns></returns>
        public static int ArgMin(double[] data, int start, int stop)
        {
            // Searches the half-open range [start, stop); it returns start when stop <= start.
            double minValue = data[start];
            var minArg = start;
            for (var i = start; i < stop; i++)
            {
                var d = data[i];
                if (d < minValue)
                {
                    minValue = d;
                    minArg = i;
                }
            }
            return minArg;
        }

        /// <summary>
        ///     Determine index of mimimum argument in array
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <returns></returns>
        public static int ArgMin(short[] data, int start, int stop)
        {
            short minValue = data[start];
            var minArg = start;
            for (var i = start; i < stop; i++)
            {
                var d = data[i];
                if (d < minValue)
                {
                    minValue = d;
                    minArg = i;
                }
            }
            return minArg;
        }

        /// <summary>
        ///     Extends the borders of an 1D array
        /// </summary>
        /// <param name="sourceData">1D input array</param>
        /// <param name="method">Method how the borders are extended</param>
        /// <param name="border">length of border</param>
        /// <returns></returns>
        public static double[] ExtendBorders(double[] sourceData, BorderHandlingMethod method, int border)
        {
            // The result has length n + 2*border, and the original samples sit at offset border.
            var dataExt = new double[sourceData.Length + 2 * border];

            Array.Copy(sourceData, 0, dataExt, border, sourceData.Length);

            switch (method)
            {
                // Nearest: Repeat the edge values into the borders
                case BorderHandlingMethod.Nearest:
                    for (var i = 0; i < border; i++)
                    {
                        dataExt[i] = sourceData[0];
                        dataExt[dataExt.Length - border + i] = sourceData[sourceData.Length - 1];
                    }
                    break;

                // Wrap: Fill left border with right border values and vice versa
                case BorderHandlingMethod.Wrap:
                    for (var i = 0; i < border; i++)
                    {
                        // Requires border <= sourceData.Length, otherwise the index goes negative.
                        dataExt[i] = sourceData[sourceData.Length - border + i];
                        dataExt[dataExt.Length - border + i] = sourceData[i];
                    }
                    break;

                // Mirror borders, ex: [2, 1, 1]
                case BorderHandlingMethod.Mirror:
                    for (var i = 0; i < border; i++)
                    {
                        // The edge sample is repeated: for [1,2,3] with border 2, the left side
                        // becomes [2,1] and the right side becomes [3,2].
                        dataExt[i] = sourceData[border - i - 1];
                        dataExt[dataExt.Length - border + i] = sourceData[sourceData.Length - i - 1];
                    }
                    break;

                // Fill borders with mean of signal before applying filter. The borders are "invisible". Gaussian style.
                case BorderHandlingMethod.ConstantMean:
                    // The mean of the whole signal, so border samples pull filtered edges toward
                    // the global level.
                    var mean = Mean(sourceData);

                    for (var i = 0; i < border; i++)
                    {
                        dataExt[i] = mean; //Left border
                        dataExt[dataExt.Length - border + i] = mean; //right border
                    }
                    break;

                // Fill borders with zeros
                case BorderHandlingMethod.ConstantZero:
                    // Nothing, as default is zero
                    break;
            }

            return dataExt;
        }

        /// <summary>
        ///     Create a 1D array with linear increasing indices
        /// </summary>
        /// <param name="num"></param>
        /// <param name="start"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        public static double[] LinearRange(int num, double start = 0.0, double step = 1.0)
        {
            var range = new double[num];
            for(var i = 0; i < num; i++)
                range[i] = start + i * step;
            return range;
        }

        /// <summary>
        ///     Calculate central differences of 1D array. Like np.gradient
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static double[] Differences(double[] data)
        {
            var diff = new double[data.Length];

            // One-sided differences at both ends. At least 2 samples are needed; a 1-sample array
            // throws.
            diff[0] = data[1] - data[0];

            for (var i = 1; i < data.Length - 1; i++)
                diff[i] = (data[i + 1] - data[i - 1]) / 2;

            diff[data.Length - 1] = data[data.Length - 1] - data[data.Length - 2];

            return diff;
        }

        /// <summary>
        ///     Calculate central differences of 1D array. Like np.gradient
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static short[] Differences(short[] data)
        {
            var diff = new short[data.Length];

            diff[0] = (short) (data[1] - data[0]);

            for (var i = 1; i < data.Length - 1; i++)
                diff[i] = (short) ((data[i + 1] - data[i - 1]) / 2);

            diff[data.Length - 1] = (short) (data[data.Length - 1] - data[data.Length - 2]);

            return diff;
        }

        /// <summary>
        ///     Multiply 1D array element wise by scalar
        /// </summary>
        /// <param name="data"></param>
        /// <param name="scalar"></param>
        /// <returns></returns>
        public static double[] Multiply(double[] data, double scalar)
        {
            var dataNew = new double[data.Length];
            for(var i = 0; i < data.Length; i++)
                dataNew[i] = data[i] * scalar;
            return dataNew;
        }

        /// <summary>
        ///     Divide 1D array element wise by scalar
        /// </summary>
        /// <param name="data"></param>
        /// <param name="scalar"></param>
        /// <returns></returns>
        public static double[] Divide(double[] data, double scalar) => Multiply(data, 1 / scalar);

        /// <summary>
        ///     Add scalar to 1D array element wise
        /// </summary>
        /// <param name="data"></param>
        /// <param name="scalar"></param>
        /// <returns></returns>
        public static double[] Add(double[] data, double scalar)
        {
            var dataNew = new double[data.Length];
            for(var i = 0; i < data.Length; i++)
                dataNew[i] = data[i] + scalar;
            return dataNew;
        }

        /// <summary>
        /// Add scalar to 1D array element wise
        /// </summary>
        /// <param name="data"></param>
        /// <param name="scalar"></param>
        /// <returns></returns>
        public static short[] Add(short[] data, double scalar)
        {
            var dataNew = new short[data.Length];
            for (var i = 0; i < data.Length; i++)
                dataNew[i] = (short)(data[i] + scalar);
            return dataNew;
        }

        /// <summary>
        ///     Subtract scalar from 1D array element wise
        /// </summary>
        /// <param name="data"></param>
        /// <param name="scalar"></param>
        /// <returns></returns>
        public static double[] Subtract(double[] data, double scalar) => Add(data, -scalar);

        /// <summary>
        ///     Subtract scalar from 1D array element wise
        /// </summary>
        /// <param name="data"></param>
        /// <param name="scalar"></param>
        /// <returns></returns>
        public static short[] Subtract(short[] data, double scalar) => Add(data, -scalar);

        /// <summary>
        ///     Calculate absolute of 1D array element wise
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static double[] Abs(double[] data)
        {
            var dataNew = new double[data.Length];
            for(var i = 0; i < data.Length; i++)
                dataNew[i] = Math.Abs(data[i]);
            return dataNew;
        }

        /// <summary>
        ///     Calculate absolute of 1D array element wise
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static short[] Abs(short[] data)
        {
            var dataNew = new short[data.Length];
            for (var i = 0; i < data.Length; i++)
                dataNew[i] = Math.Abs(data[i]);
            return dataNew;
        }

        /// <summary>
        ///     Find local maxima in a 2D array. Zero-Padded input thus the edges are assumed to have out-of-plane peaks.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>
        ///     A list of maxima with format of row-column
        /// </returns>
        public static List<Tuple<int, int>> FindLocalMax(double[,] data)
        {
            var dim0 = data.GetLength(0);
            var dim1 = data.GetLength(1);
            var maxima = new List<Tuple<int, int>>();

            // Inputs with fewer than 3 rows or 3 columns never report maxima.
            if(dim0 < 3 || dim1 < 3)
                return maxima;

            // Pad with zeros
            // The zero padding makes positive edge values count as peaks against the border.
            // Negative data never gives edge peaks.
            var dataPad = new double[dim0 + 2, dim1 + 2];
            for (var i = 0; i < dim0; i++)
                for (var j = 0; j < dim1; j++)
                    dataPad[i + 1, j + 1] = data[i, j];

            for (var i = 1; i < dataPad.GetLength(0) - 1; i++)
                for (var j = 1; j < dataPad.GetLength(1) - 1; j++)
                {
                    var current = dataPad[i, j];

                    // Compare with all eight neighbours
                    if (current > dataPad[i, j + 1] && current > dataPad[i, j - 1] && current > dataPad[i + 1, j] &&
                        current > dataPad[i - 1, j] && current > dataPad[i - 1, j - 1] && current > dataPad[i - 1, j + 1] &&
                        current > dataPad[i + 1, j - 1] && current > dataPad[i + 1, j + 1])
                        maxima.Add(new Tuple<int, int>(i - 1, j - 1));
                }

            return maxima;
        }
    }
}
