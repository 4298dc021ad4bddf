/*
 * Enumerates three colour maps: blue–red, white–red and black–white.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Branelor.CMOS.GuiTools
{
    public enum enColorMap
    {
        BlueRed,
        WhiteRed,
        BlackWhite
    }
}
