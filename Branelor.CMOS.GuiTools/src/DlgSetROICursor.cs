/*
 * Shows a fixed-size modal form with four numeric rows (column, row, width and height), each
 * limited to 1..65 and filled from the ROI's current SensorRegion. Pressing OK or Enter stores the
 * four values as a new Roi assigned to SensorRegion; Cancel or Escape closes without touching the
 * settings. EnableUISize can lock width and height so that only the position can be edited.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// Edits the position (1-based sensor column and row) and size of one ROI. OK writes the
    /// values to the SettingsRoi as a new SensorRegion, which raises its settings event; Cancel
    /// leaves it unchanged. With EnableUISize false only the position can be changed.
    /// </summary>
    public class DlgSetROICursor : Form
    {
        // the chip has 65 x 65 sensors
        private const int sensorCount = 65;

        /// <summary>
        /// The dialog reads this SettingsRoi in the constructor and writes to it only in the OK
        /// handler; it holds a reference to the object, not a copy.
        /// </summary>
        private readonly SettingsRoi settings;
        private readonly NumericUpDown numericUpDownLeft;
        private readonly NumericUpDown numericUpDownTop;
        private readonly NumericUpDown numericUpDownWidth;
        private readonly NumericUpDown numericUpDownHeight;
        private readonly Button buttonOK;
        private readonly Button buttonCancel;

        public DlgSetROICursor(SettingsRoi settings)
        {
            this.settings = settings;

            Text = "ROI " + settings.RoiID;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.Manual;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(200, 160);

            numericUpDownLeft = AddRow("numericUpDownLeft", "Column", 0, settings.SensorRegion.Left);
            numericUpDownTop = AddRow("numericUpDownTop", "Row", 1, settings.SensorRegion.Top);
            numericUpDownWidth = AddRow("numericUpDownWidth", "Width", 2, settings.SensorRegion.Width);
            numericUpDownHeight = AddRow("numericUpDownHeight", "Height", 3, settings.SensorRegion.Height);

            // OK and Cancel close the form through their DialogResult values, so the Click handler
            // only has to store the values.
            buttonOK = new Button() { Name = "buttonOK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(20, 125), Size = new Size(75, 25) };
            buttonOK.Click += OnButtonOKClick;
            buttonCancel = new Button() { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(105, 125), Size = new Size(75, 25) };
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
        }

        public bool EnableUISize
        {
            // The getter reads only the width control; the setter always switches width and height
            // together, so the two stay equal.
            get { return numericUpDownWidth.Enabled; }
            set
            {
                numericUpDownWidth.Enabled = value;
                numericUpDownHeight.Enabled = value;
            }
        }

        /// <summary>
        /// Each row sits 27 pixels below the one before it; row 3 puts the label at y 93 and the
        /// box at y 91.
        /// </summary>
        private NumericUpDown AddRow(string name, string label, int row, int value)
        {
            Controls.Add(new Label() { Text = label, Location = new Point(20, 12 + row * 27), Size = new Size(70, 20) });
            NumericUpDown upDown = new NumericUpDown() { Name = name, Minimum = 1, Maximum = sensorCount, Location = new Point(100, 10 + row * 27), Size = new Size(80, 20) };
            // The value is clamped before it is assigned because NumericUpDown throws when Value
            // falls outside Minimum..Maximum; a stored 0 shows as 1 and 70 shows as 65.
            upDown.Value = Math.Max(1, Math.Min(sensorCount, value));
            Controls.Add(upDown);
            return upDown;
        }

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            // Assigning a new Roi goes through the SensorRegion setter instead of changing the
            // existing object in place. The decimal casts lose nothing, since DecimalPlaces stays
            // at its default of zero.
            settings.SensorRegion = new Roi((int)numericUpDownLeft.Value, (int)numericUpDownTop.Value, (int)numericUpDownWidth.Value, (int)numericUpDownHeight.Value);
        }
    }
}
