/*
 * Hands out plot trace colors from a fixed 15-entry table, lowest free slot first, and keeps track
 * per instance of which ones are taken. ResetUsedColor frees one color and Reset frees all of
 * them. A color is found again with Color's ==, so pass back the value this class returned.
 */
using System.Drawing;

namespace Branelor.InstrumentBase
{
    public class Colors
    {
        private bool[] usedColor = new bool[15];
        private static Color[] plotTraceColors = new Color[15] { Color.Black, Color.Green, Color.Red, Color.Blue, Color.Orange, Color.YellowGreen, Color.Aqua, Color.Violet, Color.Yellow, Color.Crimson, Color.MediumPurple, Color.Salmon, Color.Chocolate, Color.Olive, Color.Magenta };

        /// <summary>
        /// Scans for the lowest free slot, so the first call gives Black and the second Green. When
        /// all 15 slots are taken it returns Black without marking anything, so Black can be handed
        /// out more than once.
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

        public void Reset()
        {
            for (int ii = 0; ii < this.usedColor.Length; ii++)
            {
                this.usedColor[ii] = false;
            }
        }
    }
}
