/*
 * Holds appearance defaults for a view, a grid and a plot with its axes, and also hands out trace
 * colors from a 14-entry table. The allocation works like Colors, but the table has no Red.
 * GetNextUnusedColor, the two ResetUsedColor overloads and the static GetTraceColor share the
 * color table; GetTraceColor picks by ID alone and ignores which colors are taken.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.InstrumentBase
{
    public class SettingsGUI
    {
        /// <summary>
        /// The taken flags belong to each instance, while the color table is static and shared by
        /// all instances.
        /// </summary>
        private bool[] usedColor = new bool[14];
        private static Color[] plotTraceColors = new Color[14] { Color.Black, Color.Green, Color.Blue, Color.Orange, Color.YellowGreen, Color.Aqua, Color.Violet, Color.Yellow, Color.Crimson, Color.MediumPurple, Color.Salmon, Color.Chocolate, Color.Olive, Color.Magenta };

        /// <summary>
        /// Every background starts as SystemColors.Control with zero padding and no border; axis
        /// minimums and spans start at 0 and unit factors at 1.
        /// </summary>
        public SettingsGUI()
        {
            // System color.control is default value
            ViewBackColor = System.Drawing.SystemColors.Control;
            ViewPadding = new Padding(0);
            ViewBorder = false;
            ViewBorderColor = Color.Black;

            GridBackColor = System.Drawing.SystemColors.Control;
            GridPadding = new Padding(0);
            GridBorder = false;
            GridBorderColor = Color.Black;

            PlotBackColor = System.Drawing.SystemColors.Control;
            // It starts equal to PlotBackColor, so grid lines match the plot background until one
            // of the two is changed.
            PlotGridLineColor = System.Drawing.SystemColors.Control;
            PlotPadding = new Padding(0);
            PlotBorder = false;
            PlotBorderColor = Color.Black;

            PlotAxisXLabel = "";
            PlotAxisXMin = 0;
            PlotAxisXSpan = 0;
            PlotAxisXUnitFactor = 1;

            PlotAxisYLabel = "";
            PlotAxisYMin = 0;
            PlotAxisYSpan = 0;
            PlotAxisYUnitFactor = 1;

            PlotAxisYrLabel = "";
            PlotAxisY2Min = 0;
            PlotAxisY2Span = 0;
            PlotAxisY2UnitFactor = 1;

            PlotAxisColor = Color.Black;
            PlotLabelColor = Color.Black;
        }

        public Color ViewBackColor { get; set; }
        public Padding ViewPadding { get; set; }
        public bool ViewBorder { get; set; }
        public Color ViewBorderColor { get; set; }

        public Color GridBackColor { get; set; }
        public Padding GridPadding { get; set; }
        public bool GridBorder { get; set; }
        public Color GridBorderColor { get; set; }
       
        public Color PlotBackColor { get; set; }
        public Color PlotGridLineColor { get; set; }
        public Padding PlotPadding { get; set; }
        public bool PlotBorder { get; set; }
        public Color PlotBorderColor { get; set; }

        public string PlotAxisXLabel { get; set; }
        /// <summary>
        /// The X-axis minimum and span are long, while both Y axes use double.
        /// </summary>
        public long PlotAxisXMin { get; set; }
        public long PlotAxisXSpan { get; set; }
        public double PlotAxisXUnitFactor { get; set; }
 
        public string PlotAxisYLabel { get; set; }
        public double PlotAxisYMin { get; set; }
        public double PlotAxisYSpan { get; set; }
        public double PlotAxisYUnitFactor { get; set; }

        public string PlotAxisYrLabel { get; set; }
        public double PlotAxisY2Min { get; set; }
        public double PlotAxisY2Span { get; set; }
        public double PlotAxisY2UnitFactor { get; set; }

        public Color PlotLabelColor { get; set; }
        public Color PlotAxisColor { get; set; }

        /// <summary>
        /// Returns the lowest free entry and marks it taken: Black first, then Green, then Blue.
        /// Once all 14 are taken it returns Black without marking anything.
        /// </summary>
        public Color GetNextUnusedColor()
        {
            for (int ii = 0; ii < this.usedColor.Length; ii++)
            {
                if (!this.usedColor[ii])
                {
                    this.usedColor[ii] = true;
                    return plotTraceColors[ii];
                }
            }
            return Color.Black;
        }

        /// <summary>
        /// Frees the first matching entry and does nothing for a color not in the table; the match
        /// uses Color's ==, so pass a value this class returned.
        /// </summary>
        public void ResetUsedColor(Color color)
        {
            for (int ii = 0; ii < plotTraceColors.Length; ii++)
            {
                if (plotTraceColors[ii] == color)
                {
                    this.usedColor[ii] = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Frees all 14 entries, so the next GetNextUnusedColor starts again at Black.
        /// </summary>
        public void ResetUsedColor()
        {
            for (int ii = 0; ii < this.usedColor.Length; ii++)
            {
                this.usedColor[ii] = false;
            }
        }

        /// <summary>
        /// Cycles through the table by ID. For example, ID 15 gives 15 % 14 = 1, which is Green. A
        /// negative ID gives a negative index under C#'s %, and the array access then throws.
        /// </summary>
        public static Color GetTraceColor(int ID)
        {
            int index = (ID) % plotTraceColors.Length;
            return plotTraceColors[index];
        }
    }
}
