using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// Holds a MeaField with its colour legend docked at the right.
    /// </summary>
    public class MeaFieldView : UserControl
    {
        private const int legendWidth = 80;
        private readonly ColorMapLegend legend;

        public MeaFieldView()
        {
            MeaField = new MeaField();
            MeaField.Dock = DockStyle.Fill;

            legend = new ColorMapLegend();
            legend.Dock = DockStyle.Right;
            legend.Width = legendWidth;

            // Docking takes the last added control first, so the legend keeps its strip and the
            // field fills the rest.
            Controls.Add(MeaField);
            Controls.Add(legend);
            BackColor = Color.White;
        }

        public MeaField MeaField { get; private set; }

        public Roi ChipRegion
        {
            get { return MeaField.ChipRegion; }
            set { MeaField.ChipRegion = value; }
        }

        public void SetLegend(string labelMin, string labelMax, List<Color> colorPalette)
        {
            legend.Create(colorPalette);
            legend.LabelMin = labelMin;
            legend.LabelMax = labelMax;
        }

        public void SetLegendVisible(bool visible)
        {
            legend.Visible = visible;
        }
    }
}
