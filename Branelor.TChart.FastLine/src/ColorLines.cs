using Steema.TeeChart.Tools;

namespace Branelor.TChart.FastLine
{
    /// <summary>
    /// The colour lines (ColorLine tools on the Y axis) of a <c>FastLine</c>. Their values are in Y
    /// axes units, so they are rescaled with the traces whenever the Y axes unit steps.
    /// </summary>
    internal class ColorLines
    {
        /// <summary>
        /// Our parent <c>FastLine</c>.
        /// </summary>
        private FastLine fastLine;

        internal ColorLines(FastLine fast)
        {
            fastLine = fast;
        }

        /// <summary>
        /// Multiplies every line value by 1000, matching a Y axes unit three decades down (mV to µV).
        /// </summary>
        internal void ScaleUp()
        {
            foreach (Tool tool in fastLine.tChart.Tools)
            {
                ColorLine line = tool as ColorLine;
                if (line != null && line.Axis == fastLine.tChart.Axes.Left)
                {
                    line.Value *= 1000;
                }
            }
        }

        /// <summary>
        /// Divides every line value by 1000, matching a Y axes unit three decades up (µV to mV).
        /// </summary>
        internal void ScaleDown()
        {
            foreach (Tool tool in fastLine.tChart.Tools)
            {
                ColorLine line = tool as ColorLine;
                if (line != null && line.Axis == fastLine.tChart.Axes.Left)
                {
                    line.Value /= 1000;
                }
            }
        }
    }
}
