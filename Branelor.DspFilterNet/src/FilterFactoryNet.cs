using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Numerics;
using NWaves.Filters.Base;
using NWaves.Filters.Bessel;
using NWaves.Filters.Butterworth;
using NWaves.Filters.Fda;

namespace Branelor.DspFilterNet
{
    public static class FilterFactoryNet
    {
        /// <summary>
        /// Callers create one filter per channel with the same parameters, and NWaves finds the
        /// Bessel prototype poles by iterative root finding, about 0.1 s per call; so each design's
        /// sections are kept and shared by its filters, which only read them.
        /// </summary>
        private static readonly ConcurrentDictionary<Tuple<FamilyType, FilterType, int, double, double, double>, double[][]> designs = new ConcurrentDictionary<Tuple<FamilyType, FilterType, int, double, double, double>, double[][]>();

        /// <summary>
        /// A filter with its own state over the design of these parameters.
        /// </summary>
        public static FilterNet CreateFilter(FamilyType family, FilterType type, ParamsNet param)
        {
            var key = Tuple.Create(family, type, param.Order, param.Frequency, param.BandwidthHz, param.SampleRate);
            return new FilterNet(designs.GetOrAdd(key, k => Design(family, type, param)));
        }

        /// <summary>
        /// Designs the filter with NWaves (analog prototype poles, bilinear transform, frequencies
        /// normalised to the sample rate) and splits it into second-order sections. The gain is unity
        /// at DC for a low pass, at Nyquist for a high pass and at Frequency for a band pass.
        /// </summary>
        private static double[][] Design(FamilyType family, FilterType type, ParamsNet param)
        {
            var poles = family == FamilyType.Bessel ? PrototypeBessel.Poles(param.Order) : PrototypeButterworth.Poles(param.Order);
            var f = param.Frequency / param.SampleRate;
            TransferFunction tf;
            double w;
            switch (type)
            {
                case FilterType.Lowpass:
                    tf = DesignFilter.IirLpTf(f, poles, null);
                    w = 0;
                    break;
                case FilterType.Highpass:
                    tf = DesignFilter.IirHpTf(f, poles, null);
                    w = Math.PI;
                    break;
                default:
                    // The order is that of the prototype, so a band pass has 2·Order poles.
                    var halfWidth = param.BandwidthHz / 2 / param.SampleRate;
                    tf = DesignFilter.IirBpTf(f - halfWidth, f + halfWidth, poles, null);
                    w = 2 * Math.PI * f;
                    break;
            }

            // A section of first order comes with two coefficients; the missing ones are zero.
            var sections = DesignFilter.TfToSos(tf).Select(s =>
            {
                var b = s.Numerator.Concat(new double[3]).ToArray();
                var a = s.Denominator.Concat(new double[3]).ToArray();
                return new[] { b[0] / a[0], b[1] / a[0], b[2] / a[0], a[1] / a[0], a[2] / a[0] };
            }).ToArray();

            // NWaves takes the gain from the expanded polynomials, which lose all precision at high
            // orders and low frequencies (an order 8 band pass at 300 Hz of 25 kHz passes 1e10);
            // the sections keep it, so the gain is set again from them.
            var zi = Complex.FromPolarCoordinates(1, -w);
            Complex h = 1;
            foreach (var c in sections)
            {
                h *= (c[0] + zi * (c[1] + zi * c[2])) / (1 + zi * (c[3] + zi * c[4]));
            }
            for (var k = 0; k < 3; k++)
            {
                sections[0][k] /= h.Magnitude;
            }
            return sections;
        }
    }
}
