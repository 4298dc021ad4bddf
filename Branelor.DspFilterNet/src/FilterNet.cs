namespace Branelor.DspFilterNet
{
    /// <summary>
    /// IIR filter run in double precision as cascaded second-order sections (direct form II
    /// transposed). The state carries over between Process calls, so successive blocks of one
    /// channel filter as one long signal; use one instance per channel.
    /// </summary>
    public class FilterNet
    {
        // Per section: b0, b1, b2, a1, a2 (a0 scaled to 1).
        private readonly double[][] sections;
        // Per section: the two delay values z1, z2.
        private readonly double[][] state;

        internal FilterNet(double[][] sections)
        {
            this.sections = sections;
            state = new double[sections.Length][];
            for (var s = 0; s < sections.Length; s++)
            {
                state[s] = new double[2];
            }
        }

        /// <summary>
        /// Filters the block in place.
        /// </summary>
        public void Process(double[] data)
        {
            for (var s = 0; s < sections.Length; s++)
            {
                var c = sections[s];
                double b0 = c[0], b1 = c[1], b2 = c[2], a1 = c[3], a2 = c[4];
                var z1 = state[s][0];
                var z2 = state[s][1];
                for (var i = 0; i < data.Length; i++)
                {
                    var x = data[i];
                    var y = b0 * x + z1;
                    z1 = b1 * x - a1 * y + z2;
                    z2 = b2 * x - a2 * y;
                    data[i] = y;
                }
                state[s][0] = z1;
                state[s][1] = z2;
            }
        }
    }
}
