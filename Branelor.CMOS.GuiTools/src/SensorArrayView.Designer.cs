using System.Windows.Forms;
using Branelor.InstrumentBase;

namespace Branelor.CMOS.GuiTools
{
    partial class SensorArrayView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripLabelCurrentElectrodePosition = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparatorSensorSelection = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonSensorSelect = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSensorSelectAll = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparatorSelectSensor = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonSelectSensorOnOff = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSelectSensorAutomatic = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSelectSensorRemove = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparatorRoi = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabelROICursor = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButtonAddROICursor = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSetROICursor = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonRemoveROICursor = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparatorSetSingleRoiCursor = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonSetSingleRoiCursor = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparatorActivity = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabelThreshold = new System.Windows.Forms.ToolStripLabel();
            this.toolStripNumericUpDownActivityThreshold = new Branelor.InstrumentBase.ToolStripNumericUpDown();
            this.toolStripSeparatorColorMapMinMax = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabelRange = new System.Windows.Forms.ToolStripLabel();
            this.toolStripNumericUpDownColorMapMinMax = new Branelor.InstrumentBase.ToolStripNumericUpDown();
            this.toolStripLabelColorMapScaleUnit = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparatorOpenSettingsDialog = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonSettings = new System.Windows.Forms.ToolStripButton();
            this.panel = new System.Windows.Forms.Panel();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.toolStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabelCurrentElectrodePosition,
            this.toolStripSeparatorSensorSelection,
            this.toolStripButtonSensorSelect,
            this.toolStripButtonSensorSelectAll,
            this.toolStripSeparatorSelectSensor,
            this.toolStripButtonSelectSensorOnOff,
            this.toolStripButtonSelectSensorAutomatic,
            this.toolStripButtonSelectSensorRemove,
            this.toolStripSeparatorRoi,
            this.toolStripLabelROICursor,
            this.toolStripButtonAddROICursor,
            this.toolStripButtonSetROICursor,
            this.toolStripButtonRemoveROICursor,
            this.toolStripSeparatorSetSingleRoiCursor,
            this.toolStripButtonSetSingleRoiCursor,
            this.toolStripSeparatorActivity,
            this.toolStripLabelThreshold,
            this.toolStripNumericUpDownActivityThreshold,
            this.toolStripSeparatorColorMapMinMax,
            this.toolStripLabelRange,
            this.toolStripNumericUpDownColorMapMinMax,
            this.toolStripLabelColorMapScaleUnit,
            this.toolStripSeparatorOpenSettingsDialog,
            this.toolStripButtonSettings});
            this.toolStrip.Location = new System.Drawing.Point(0, 510);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(901, 35);
            this.toolStrip.TabIndex = 0;
            this.toolStrip.Text = "toolStrip";
            // 
            // toolStripLabelCurrentElectrodePosition
            // 
            this.toolStripLabelCurrentElectrodePosition.AutoSize = false;
            this.toolStripLabelCurrentElectrodePosition.AutoToolTip = true;
            this.toolStripLabelCurrentElectrodePosition.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripLabelCurrentElectrodePosition.Name = "toolStripLabelCurrentElectrodePosition";
            this.toolStripLabelCurrentElectrodePosition.Size = new System.Drawing.Size(60, 22);
            this.toolStripLabelCurrentElectrodePosition.Text = "---";
            this.toolStripLabelCurrentElectrodePosition.ToolTipText = "Sensor at Mouse Position";
            // 
            // toolStripSeparatorSensorSelection
            // 
            this.toolStripSeparatorSensorSelection.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.toolStripSeparatorSensorSelection.Name = "toolStripSeparatorSensorSelection";
            this.toolStripSeparatorSensorSelection.Size = new System.Drawing.Size(6, 35);
            // 
            // toolStripButtonSensorSelect
            // 
            this.toolStripButtonSensorSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSensorSelect.Image = global::Branelor.CMOS.GuiTools.Properties.Resources.CMOS_MEA_Control_sensor_select;
            this.toolStripButtonSensorSelect.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSensorSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSensorSelect.Name = "toolStripButtonSensorSelect";
            this.toolStripButtonSensorSelect.Size = new System.Drawing.Size(28, 32);
            this.toolStripButtonSensorSelect.Text = "toolStripButton1";
            this.toolStripButtonSensorSelect.ToolTipText = "Select Sensor Region";
            this.toolStripButtonSensorSelect.Click += new System.EventHandler(this.OnToolStripButtonSensorSelectClick);
            // 
            // toolStripButtonSensorSelectAll
            // 
            this.toolStripButtonSensorSelectAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSensorSelectAll.Image = global::Branelor.CMOS.GuiTools.Properties.Resources.CMOS_MEA_Control_sensor_selectall;
            this.toolStripButtonSensorSelectAll.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSensorSelectAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSensorSelectAll.Name = "toolStripButtonSensorSelectAll";
            this.toolStripButtonSensorSelectAll.Size = new System.Drawing.Size(28, 32);
            this.toolStripButtonSensorSelectAll.Text = "toolStripButton1";
            this.toolStripButtonSensorSelectAll.ToolTipText = "Select all Sensors";
            this.toolStripButtonSensorSelectAll.Click += new System.EventHandler(this.OnToolStripButtonSensorSelectAllClick);
            // 
            // toolStripSeparatorSelectSensor
            // 
            this.toolStripSeparatorSelectSensor.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.toolStripSeparatorSelectSensor.Name = "toolStripSeparatorSelectSensor";
            this.toolStripSeparatorSelectSensor.Size = new System.Drawing.Size(6, 35);
            // 
            // toolStripButtonSelectSensorOnOff
            // 
            this.toolStripButtonSelectSensorOnOff.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectSensorOnOff.Image = global::Branelor.CMOS.GuiTools.Properties.Resources.CMOS_MEA_Control_sensor_select_24;
            this.toolStripButtonSelectSensorOnOff.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSelectSensorOnOff.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectSensorOnOff.Name = "toolStripButtonSelectSensorOnOff";
            this.toolStripButtonSelectSensorOnOff.Size = new System.Drawing.Size(28, 32);
            this.toolStripButtonSelectSensorOnOff.Text = "toolStripButton1";
            this.toolStripButtonSelectSensorOnOff.ToolTipText = "Select Sensors On/ Off";
            this.toolStripButtonSelectSensorOnOff.Click += new System.EventHandler(this.OnToolStripButtonSelectSensorsOnOffClick);
            // 
            // toolStripButtonSelectSensorAutomatic
            // 
            this.toolStripButtonSelectSensorAutomatic.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectSensorAutomatic.Image = global::Branelor.CMOS.GuiTools.Properties.Resources.CMOS_MEA_Control_senso_auto_select_24;
            this.toolStripButtonSelectSensorAutomatic.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSelectSensorAutomatic.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectSensorAutomatic.Name = "toolStripButtonSelectSensorAutomatic";
            this.toolStripButtonSelectSensorAutomatic.Size = new System.Drawing.Size(28, 32);
            this.toolStripButtonSelectSensorAutomatic.Text = "toolStripButton1";
            this.toolStripButtonSelectSensorAutomatic.ToolTipText = "Automatic Sensor Selection";
            this.toolStripButtonSelectSensorAutomatic.Click += new System.EventHandler(this.OnToolStripButtonSelectSensorsAutomaticClick);
            // 
            // toolStripButtonSelectSensorRemove
            // 
            this.toolStripButtonSelectSensorRemove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectSensorRemove.Image = global::Branelor.CMOS.GuiTools.Properties.Resources.CMOS_MEA_Control_sensor_deselect_24;
            this.toolStripButtonSelectSensorRemove.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSelectSensorRemove.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSelectSensorRemove.Name = "toolStripButtonSelectSensorRemove";
            this.toolStripButtonSelectSensorRemove.Size = new System.Drawing.Size(28, 32);
            this.toolStripButtonSelectSensorRemove.Text = "toolStripButton1";
            this.toolStripButtonSelectSensorRemove.ToolTipText = "Remove selected Sensors";
            this.toolStripButtonSelectSensorRemove.Click += new System.EventHandler(this.OnToolStripButtonSelectSensorsRemoveClick);
            // 
            // toolStripSeparatorRoi
            // 
            this.toolStripSeparatorRoi.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.toolStripSeparatorRoi.Name = "toolStripSeparatorRoi";
            this.toolStripSeparatorRoi.Size = new System.Drawing.Size(6, 35);
            // 
            // toolStripLabelROICursor
            // 
            this.toolStripLabelROICursor.Name = "toolStripLabelROICursor";
            this.toolStripLabelROICursor.Size = new System.Drawing.Size(29, 32);
            this.toolStripLabelROICursor.Text = "ROI ";
            this.toolStripLabelROICursor.ToolTipText = "Region of Interest";
            // 
            // toolStripButtonAddROICursor
            // 
            this.toolStripButtonAddROICursor.AutoSize = false;
            this.toolStripButtonAddROICursor.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripButtonAddROICursor.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonAddROICursor.Image = global::Branelor.CMOS.GuiTools.Properties.Resources.CMOS_MEA_Control_roi;
            this.toolStripButtonAddROICursor.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonAddROICursor.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.toolStripButtonAddROICursor.Name = "toolStripButtonAddROICursor";
            this.toolStripButtonAddROICursor.Size = new System.Drawing.Size(32, 32);
            this.toolStripButtonAddROICursor.Text = "toolStripButton1";
            this.toolStripButtonAddROICursor.ToolTipText = "Add ROI Cursor";
            this.toolStripButtonAddROICursor.Click += new System.EventHandler(this.OnToolStripButtonAddROICursorClick);
            // 
            // toolStripButtonSetROICursor
            // 
            this.toolStripButtonSetROICursor.AutoSize = false;
            this.toolStripButtonSetROICursor.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSetROICursor.Image = global::Branelor.CMOS.GuiTools.Properties.Resources.CMOS_MEA_Control_roi_settings;
            this.toolStripButtonSetROICursor.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSetROICursor.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSetROICursor.Name = "toolStripButtonSetROICursor";
            this.toolStripButtonSetROICursor.Size = new System.Drawing.Size(32, 32);
            this.toolStripButtonSetROICursor.Text = "toolStripButton1";
            this.toolStripButtonSetROICursor.ToolTipText = "Set selected ROI Cursor";
            this.toolStripButtonSetROICursor.Click += new System.EventHandler(this.OnToolStripButtonSetROICursorClick);
            // 
            // toolStripButtonRemoveROICursor
            // 
            this.toolStripButtonRemoveROICursor.AutoSize = false;
            this.toolStripButtonRemoveROICursor.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonRemoveROICursor.Image = global::Branelor.CMOS.GuiTools.Properties.Resources.CMOS_MEA_Control_roi_clear;
            this.toolStripButtonRemoveROICursor.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonRemoveROICursor.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonRemoveROICursor.Name = "toolStripButtonRemoveROICursor";
            this.toolStripButtonRemoveROICursor.Size = new System.Drawing.Size(32, 32);
            this.toolStripButtonRemoveROICursor.Text = "toolStripButton1";
            this.toolStripButtonRemoveROICursor.ToolTipText = "Remove selected ROI Cursor";
            this.toolStripButtonRemoveROICursor.Click += new System.EventHandler(this.OnToolStripButtonRemoveROICursorClick);
            // 
            // toolStripSeparatorSetSingleRoiCursor
            // 
            this.toolStripSeparatorSetSingleRoiCursor.Name = "toolStripSeparatorSetSingleRoiCursor";
            this.toolStripSeparatorSetSingleRoiCursor.Size = new System.Drawing.Size(6, 35);
            // 
            // toolStripButtonSetSingleRoiCursor
            // 
            this.toolStripButtonSetSingleRoiCursor.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSetSingleRoiCursor.Image = global::Branelor.CMOS.GuiTools.Properties.Resources.CMOS_MEA_Control_roi_settings;
            this.toolStripButtonSetSingleRoiCursor.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSetSingleRoiCursor.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSetSingleRoiCursor.Name = "toolStripButtonSetSingleRoiCursor";
            this.toolStripButtonSetSingleRoiCursor.Size = new System.Drawing.Size(28, 32);
            this.toolStripButtonSetSingleRoiCursor.Text = "toolStripButton1";
            this.toolStripButtonSetSingleRoiCursor.ToolTipText = "Set ROI Cursor";
            this.toolStripButtonSetSingleRoiCursor.Click += new System.EventHandler(this.OnToolStripButtonSetSingleRoiCursorClick);
            // 
            // toolStripSeparatorActivity
            // 
            this.toolStripSeparatorActivity.Name = "toolStripSeparatorActivity";
            this.toolStripSeparatorActivity.Size = new System.Drawing.Size(6, 35);
            // 
            // toolStripLabelThreshold
            // 
            this.toolStripLabelThreshold.Name = "toolStripLabelThreshold";
            this.toolStripLabelThreshold.Size = new System.Drawing.Size(60, 32);
            this.toolStripLabelThreshold.Text = "Threshold";
            // 
            // toolStripNumericUpDownActivityThreshold
            // 
            this.toolStripNumericUpDownActivityThreshold.DecimalPlaces = 0;
            this.toolStripNumericUpDownActivityThreshold.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.toolStripNumericUpDownActivityThreshold.Margin = new System.Windows.Forms.Padding(5, 1, 0, 2);
            this.toolStripNumericUpDownActivityThreshold.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.toolStripNumericUpDownActivityThreshold.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.toolStripNumericUpDownActivityThreshold.Name = "toolStripNumericUpDownActivityThreshold";
            this.toolStripNumericUpDownActivityThreshold.Size = new System.Drawing.Size(41, 32);
            this.toolStripNumericUpDownActivityThreshold.Text = "1";
            this.toolStripNumericUpDownActivityThreshold.ToolTipText = "Signal StdDev Factor to define Threshold";
            this.toolStripNumericUpDownActivityThreshold.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // toolStripSeparatorColorMapMinMax
            // 
            this.toolStripSeparatorColorMapMinMax.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.toolStripSeparatorColorMapMinMax.Name = "toolStripSeparatorColorMapMinMax";
            this.toolStripSeparatorColorMapMinMax.Size = new System.Drawing.Size(6, 35);
            // 
            // toolStripLabelRange
            // 
            this.toolStripLabelRange.Name = "toolStripLabelRange";
            this.toolStripLabelRange.Size = new System.Drawing.Size(40, 32);
            this.toolStripLabelRange.Text = "Range";
            // 
            // toolStripNumericUpDownColorMapMinMax
            // 
            this.toolStripNumericUpDownColorMapMinMax.AutoSize = false;
            this.toolStripNumericUpDownColorMapMinMax.DecimalPlaces = 0;
            this.toolStripNumericUpDownColorMapMinMax.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.toolStripNumericUpDownColorMapMinMax.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.toolStripNumericUpDownColorMapMinMax.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.toolStripNumericUpDownColorMapMinMax.Name = "toolStripNumericUpDownColorMapMinMax";
            this.toolStripNumericUpDownColorMapMinMax.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.toolStripNumericUpDownColorMapMinMax.Size = new System.Drawing.Size(60, 20);
            this.toolStripNumericUpDownColorMapMinMax.Text = "0";
            this.toolStripNumericUpDownColorMapMinMax.ToolTipText = "Set Color Map Min/Max Values [µV]";
            this.toolStripNumericUpDownColorMapMinMax.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            // 
            // toolStripLabelColorMapScaleUnit
            // 
            this.toolStripLabelColorMapScaleUnit.Name = "toolStripLabelColorMapScaleUnit";
            this.toolStripLabelColorMapScaleUnit.Size = new System.Drawing.Size(21, 32);
            this.toolStripLabelColorMapScaleUnit.Text = "µV";
            // 
            // toolStripSeparatorOpenSettingsDialog
            // 
            this.toolStripSeparatorOpenSettingsDialog.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.toolStripSeparatorOpenSettingsDialog.Name = "toolStripSeparatorOpenSettingsDialog";
            this.toolStripSeparatorOpenSettingsDialog.Size = new System.Drawing.Size(6, 35);
            // 
            // toolStripButtonSettings
            // 
            this.toolStripButtonSettings.AutoSize = false;
            this.toolStripButtonSettings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSettings.Image = global::Branelor.CMOS.GuiTools.Properties.Resources.CMOS_MEA_Control_settings;
            this.toolStripButtonSettings.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSettings.Name = "toolStripButtonSettings";
            this.toolStripButtonSettings.Size = new System.Drawing.Size(32, 32);
            this.toolStripButtonSettings.Text = "Stimulator Settings";
            this.toolStripButtonSettings.ToolTipText = "Open Settings Dialog";
            this.toolStripButtonSettings.Click += new System.EventHandler(this.OnToolStripButtonSettingsClick);
            // 
            // panel
            // 
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(901, 510);
            this.panel.TabIndex = 1;
            // 
            // SensorArrayView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel);
            this.Controls.Add(this.toolStrip);
            this.DoubleBuffered = true;
            this.Name = "SensorArrayView";
            this.Size = new System.Drawing.Size(901, 545);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton toolStripButtonSettings;
        private System.Windows.Forms.ToolStripButton toolStripButtonAddROICursor;
        private System.Windows.Forms.ToolStripButton toolStripButtonRemoveROICursor;
        private System.Windows.Forms.ToolStripButton toolStripButtonSetROICursor;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorSensorSelection;
        private ToolStripNumericUpDown toolStripNumericUpDownActivityThreshold;
        private System.Windows.Forms.ToolStripLabel toolStripLabelCurrentElectrodePosition;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorActivity;
        private ToolStripNumericUpDown toolStripNumericUpDownColorMapMinMax;
        private System.Windows.Forms.ToolStripLabel toolStripLabelColorMapScaleUnit;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorColorMapMinMax;
        private System.Windows.Forms.ToolStripButton toolStripButtonSensorSelect;
        private System.Windows.Forms.ToolStripButton toolStripButtonSensorSelectAll;
        private System.Windows.Forms.ToolStripLabel toolStripLabelThreshold;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorRoi;

        private System.Windows.Forms.ToolStripLabel toolStripLabelROICursor;
        private Panel panel;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorOpenSettingsDialog;
        private System.Windows.Forms.ToolStripLabel toolStripLabelRange;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorSetSingleRoiCursor;
        private System.Windows.Forms.ToolStripButton toolStripButtonSetSingleRoiCursor;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorSelectSensor;
        private System.Windows.Forms.ToolStripButton toolStripButtonSelectSensorOnOff;
        private System.Windows.Forms.ToolStripButton toolStripButtonSelectSensorAutomatic;
        private System.Windows.Forms.ToolStripButton toolStripButtonSelectSensorRemove;
    }
}
