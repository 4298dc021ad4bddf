/*
 * Hosts a MeaFieldView inside the designer's panel and puts a toolstrip below it, so callers can
 * show a sensor-array map, manage ROI cursors, and set an activity threshold and a colour-map
 * range. The constructor connects the MeaField events to private handlers. These handlers update
 * the toolstrip labels and raise the control's own public events again. Each public method that
 * changes the view first checks InvokeRequired and, from another thread, calls itself again on the
 * UI thread through Invoke with a matching private delegate. The stored selection mode, the
 * colour-map unit, the settings-visibility flag and the last selected sensor region are shared
 * between the toolstrip handlers and the MeaField handlers.
 */
using Branelor.DataStream;
using Branelor.InstrumentBase;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.CMOS.GuiTools
{
    public partial class SensorArrayView : UserControl
    {
        #region Class Constructor

        /// <summary>
        /// InitializeComponent must run before any toolstrip item is used. The MeaField can already
        /// be used here because meaFieldView is created by its field initializer, which runs before
        /// this body.
        /// </summary>
        public SensorArrayView()
        {
            DoubleBuffered = true;
            Dock = DockStyle.Fill;
            InitializeComponent();
            EnableRoiResize = true;

            // The setter stores MultipleSensors and also pushes it to the MeaField. The next line
            // then sets the MeaField alone to Off. The stored mode stays MultipleSensors, and the
            // add-ROI button or EnableAutoRoiSelection applies it later.
            RoiSelectionMode = MeaField.enSelectionMode.MultipleSensors;

            meaFieldView.Dock = DockStyle.Fill;
            meaFieldView.MeaField.SelectionMode = MeaField.enSelectionMode.Off;

            meaFieldView.MeaField.EvtChipRegion += OnMeaFieldEvtChipRegion;
            meaFieldView.MeaField.EvtROICursorAdded += OnMeaFieldEvtROICursorAdded;
            meaFieldView.MeaField.EvtROICursorRemoved += OnMeaFieldEvtROICursorRemoved;
            meaFieldView.MeaField.EvtROICursorMove += OnMeaFieldEvtROICursorMove;
            meaFieldView.MeaField.EvtROICursorPos += OnMeaFieldEvtROICursorPos;
            meaFieldView.MeaField.EvtROICursorSelect += OnMeaFieldEvtROICursorSelect;
            meaFieldView.MeaField.EvtROICursorSize += OnMeaFieldEvtROICursorSize;
            meaFieldView.MeaField.EvtMousePosition += OnMeaFieldEvtMousePosition;
            meaFieldView.MeaField.EvtExploreMousePosition += OnMeaFieldEvtExploreMousePosition;
            meaFieldView.MeaField.EvtSetRois += OnMeaFieldEvtSetRois;
            meaFieldView.MeaField.EvtRemoveRois += OnMeaFieldEvtRemoveRois;

            panel.Controls.Add(meaFieldView);

            // The threshold spinner allows one decimal place, a step of 0.1 (Math.Pow(10, -1) cast
            // to decimal) and a range of 0 to 99. These limits are set on the inner
            // NumericUpDownControl.
            toolStripNumericUpDownActivityThreshold.NumericUpDownControl.DecimalPlaces = 1;
            toolStripNumericUpDownActivityThreshold.NumericUpDownControl.
                Increment = (decimal)Math.Pow(10, -1);
            toolStripNumericUpDownActivityThreshold.NumericUpDownControl.Minimum = 0.0m;
            toolStripNumericUpDownActivityThreshold.NumericUpDownControl.Maximum = 99.0m;
            toolStripNumericUpDownActivityThreshold.NumericUpDownControl.TextAlign = HorizontalAlignment.Right;
            // The handler is attached after the limits are set. Any clamping of Value caused by
            // the limit changes therefore happens before EvtActivityThreshold can be raised.
            toolStripNumericUpDownActivityThreshold.NumericUpDownControl.ValueChanged += OnToolStripNumericUpDownActivityThreshold_ValueChanged;

            // The colour-map range starts as whole numbers from 1 to 1e8. SetRangeDecimalPlaces
            // can later lower both the step and the minimum.
            toolStripNumericUpDownColorMapMinMax.NumericUpDownControl.Minimum = 1m;
            toolStripNumericUpDownColorMapMinMax.NumericUpDownControl.Maximum = 1e8m;
            toolStripNumericUpDownColorMapMinMax.NumericUpDownControl.Increment = 1;
            toolStripNumericUpDownColorMapMinMax.NumericUpDownControl.DecimalPlaces = 0;
            toolStripNumericUpDownColorMapMinMax.NumericUpDownControl.TextAlign = HorizontalAlignment.Right;
            toolStripNumericUpDownColorMapMinMax.NumericUpDownControl.ValueChanged += OnToolStripNumericUpDownColorMapMinMax_ValueChanged;

            // Both units start as none with exponent 0. The ColorMapUnit setter therefore clears
            // the unit label, and SetToolStripColorMapMax scales by 10^0 = 1 until a caller sets
            // real units. The legend starts with a single white colour.
            SignalUnit = new Unit(enUnit.none, 0);
            ColorMapUnit = new Unit(enUnit.none, 0);
            SetLegend("Min", "Max", new List<Color>() { Color.White });

            // Every button group starts hidden, and the host turns groups on through these
            // properties. The whole strip stays visible, and the automatic-selection flag keeps
            // its default of true.
            ToolStripThresholdVisible = false;
            ToolStripRangeVisible = false;
            ToolStripRoiVisible = false;
            ToolStripSelectSensorsVisible = false;
            ToolStripSensorSelectionVisible = false;
            ToolStripSingleRoiVisible = false;
            ToolStripOpenSettingsDialogVisible = false;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// User Events
        /// </summary>
        public event Action<MeaField.RoiCursorEventArgs> EvtRoiCursorAdd;
        public event Action<MeaField.RoiCursorEventArgs> EvtRoiCursorSize;
        public event Action<MeaField.RoiCursorEventArgs> EvtRoiCursorRemove;
        public event Action<MeaField.ChipRegionEventArgs> EvtChipRegion;
        public event Action<MeaField.MousePositionEventArgs> EvtExploreMousePosition;
        public event Action<SettingsRois.SetRoisEventArgs> EvtSetRois;
        public event Action<SettingsRois.RemoveRoisEventArgs> EvtRemoveRois;
        /// <summary>
        /// The event carries the cursor ID, the region recorded when the cursor was last selected,
        /// and the region it now has.
        /// </summary>
        public event Action<RoiCursorPosEventArgs> EvtRoiCursorPos;
        /// <summary>
        /// The event is raised on every value change of the threshold spinner, including a change
        /// made through SetToolStripActivityThreshold.
        /// </summary>
        public event Action<ActivityThresholdEventArgs> EvtActivityThreshold;
        public event Action<ColorMapMinMaxEventArgs> EvtColorMapMinMax;
        /// <summary>
        /// The event is raised by the settings button and the automatic-selection button, each with
        /// its own enCommand value.
        /// </summary>
        public event Action<ControlEventArgs> EvtControl;

        #region Visibility

        /// <summary>
        /// The setter shows or hides the whole toolstrip at once, whatever the settings of the
        /// individual groups.
        /// </summary>
        public bool ToolStripVisible
        {
            set
            {
                toolStrip.Visible = value;
            }

            get
            {
                return toolStrip.Visible;
            }
        }

        /// <summary>
        /// Each group property sets all items of its group together. The getter reads only one item
        /// of the group as its representative.
        /// </summary>
        public bool ToolStripThresholdVisible
        {
            set
            {
                toolStripNumericUpDownActivityThreshold.Visible = value;
                toolStripLabelThreshold.Visible = value;
                toolStripSeparatorActivity.Visible = value;
            }

            get
            {
                return toolStripNumericUpDownActivityThreshold.Visible;
            }
        }
        public bool ToolStripRoiVisible
        {
            set
            {
                toolStripButtonAddROICursor.Visible = value;
                toolStripButtonRemoveROICursor.Visible = value;
                toolStripButtonSetROICursor.Visible = value;
                toolStripLabelROICursor.Visible = value;
                toolStripSeparatorRoi.Visible = value;
            }

            get
            {
                return toolStripButtonAddROICursor.Visible;
            }
        }
        /// <summary>
        /// The automatic button needs both this group flag and selectSensorsSettingsVisible. Each
        /// of the two setters combines its own value with the other flag, so the order in which
        /// they are set does not matter.
        /// </summary>
        public bool ToolStripSelectSensorsVisible
        {
            set
            {
                toolStripSeparatorSelectSensor.Visible = value;
                toolStripButtonSelectSensorOnOff.Visible = value;
                toolStripButtonSelectSensorAutomatic.Visible = value && selectSensorsSettingsVisible;
                toolStripButtonSelectSensorRemove.Visible = value;
            }

            get
            {
                return toolStripButtonSelectSensorOnOff.Visible;
            }
        }

        /// <summary>
        /// The second flag is read from the on/off button. For example, setting this to true while
        /// the group is hidden leaves the automatic button hidden until
        /// ToolStripSelectSensorsVisible is set to true.
        /// </summary>
        public bool ToolStripSelectSensorsSettingsVisible
        {
            set
            {
                selectSensorsSettingsVisible = value;
                toolStripButtonSelectSensorAutomatic.Visible = value && toolStripButtonSelectSensorOnOff.Visible;
            }

            get
            {
                return selectSensorsSettingsVisible;
            }
        }

        public bool ToolStripSensorSelectionVisible
        {
            set
            {
                toolStripButtonSensorSelect.Visible = value;
                toolStripButtonSensorSelectAll.Visible = value;
                toolStripSeparatorSensorSelection.Visible = value;
            }

            get
            {
                return toolStripButtonSensorSelect.Visible;
            }
        }

        public bool ToolStripSingleRoiVisible
        {
            set
            {
                toolStripButtonSetSingleRoiCursor.Visible = value;
                toolStripSeparatorSetSingleRoiCursor.Visible = value;
            }

            get
            {
                return toolStripButtonSetSingleRoiCursor.Visible;
            }
        }

        public bool ToolStripRangeVisible
        {
            set
            {
                toolStripNumericUpDownColorMapMinMax.Visible = value;
                toolStripSeparatorColorMapMinMax.Visible = value;
                toolStripLabelRange.Visible = value;
                toolStripLabelColorMapScaleUnit.Visible = value;
            }

            get
            {
                return toolStripNumericUpDownColorMapMinMax.Visible;
            }
        }

        public bool ToolStripOpenSettingsDialogVisible
        {
            set
            {
                toolStripSeparatorOpenSettingsDialog.Visible = value;
                toolStripButtonSettings.Visible = value;
            }

            get
            {
                return toolStripButtonSettings.Visible;
            }
        }

        #endregion Visibility

        public SettingsRois SettingsRois
        {
            get
            {
                return meaFieldView.MeaField.Settings;
            }
        }

        /// <summary>
        /// Builds a new list on each call with the SensorRegion of every ROI, in the order
        /// GetRoiIDs returns the IDs.
        /// </summary>
        public List<Roi> Rois
        {
            get
            {
                List<Roi> rois = new List<Roi>();
                foreach (int id in meaFieldView.MeaField.Settings.GetRoiIDs())
                {
                    rois.Add(meaFieldView.MeaField.Settings.GetRoi(id).SensorRegion);
                }
                return rois;
            }
        }

        /// <summary>
        /// Does the same as Rois but keys each region by its ID. Dictionary.Add throws if an ID
        /// appears twice.
        /// </summary>
        public Dictionary<int, Roi> RoisDict
        {
            get
            {
                Dictionary<int, Roi> rois = new Dictionary<int, Roi>();
                foreach (int id in meaFieldView.MeaField.Settings.GetRoiIDs())
                {
                    rois.Add(id, meaFieldView.MeaField.Settings.GetRoi(id).SensorRegion);
                }
                return rois;
            }
        }

        #region Properties

        /// <summary>
        /// The unit of the electrode values of the Map.
        /// </summary>
        public Unit SignalUnit { get; set; }

        /// <summary>
        /// The unit of the Min/Max values of the Color Map.
        /// </summary>
        public Unit ColorMapUnit
        {
            get
            {
                return colorMapUnit;
            }
            // The unit label is left empty for enUnit.none. Otherwise it shows the unit's ToString
            // text. The stored unit also sets the exponent used by SetToolStripColorMapMax.
            set
            {
                colorMapUnit = value;
                if (colorMapUnit.Type == enUnit.none)
                {
                    toolStripLabelColorMapScaleUnit.Text = "";
                }
                else
                {
                    toolStripLabelColorMapScaleUnit.Text = colorMapUnit.ToString();
                }
            }
        }

        /// <summary>
        /// The setter stores the mode and pushes it to the MeaField. The on/off button turns green
        /// only for SingleSensors. The getter returns the stored mode, which can differ from
        /// MeaField.SelectionMode after the constructor, the sensor-select button or
        /// EnableAutoRoiSelection(false) write to the MeaField directly.
        /// </summary>
        public MeaField.enSelectionMode RoiSelectionMode
        {
            set
            {
                roiSelectionMode = value;
                meaFieldView.MeaField.SelectionMode = roiSelectionMode;

                if (roiSelectionMode == MeaField.enSelectionMode.SingleSensors)
                {
                    toolStripButtonSelectSensorOnOff.BackColor = Color.LightGreen;
                }
                else
                {
                    toolStripButtonSelectSensorOnOff.BackColor = SystemColors.Control;
                }

            }

            get
            {
                return roiSelectionMode;
            }
        }

        /// <summary>
        /// Forwards the value to the MeaField with no state of its own.
        /// </summary>
        public bool EnableRoiResize
        {
            set { meaFieldView.MeaField.EnableRoiResize = value; }
            get { return meaFieldView.MeaField.EnableRoiResize; }
        }

        public bool EnableMultibleRois
        {
            set { meaFieldView.MeaField.EnableMultibleRois = value; }
            get { return meaFieldView.MeaField.EnableMultibleRois; }
        }

        /// <summary>
        /// Setting true restores the stored RoiSelectionMode on the MeaField. Setting false forces
        /// the MeaField to Off but keeps the stored mode, so a later true brings it back.
        /// </summary>
        public bool EnableAutoRoiSelection
        {
            set
            {
                meaFieldView.MeaField.EnableAutoRoiSelection = value;
                if (value == true)
                {
                    meaFieldView.MeaField.SelectionMode = RoiSelectionMode;
                }
                else
                {
                    meaFieldView.MeaField.SelectionMode = MeaField.enSelectionMode.Off;
                }
            }
            get { return meaFieldView.MeaField.EnableAutoRoiSelection; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called from another thread, this re-runs itself on the UI thread through Invoke, which
        /// blocks until the call finishes, and then returns early. The other public methods below
        /// follow the same pattern.
        /// </summary>
        public void SetChipRegion(Roi roi)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetChipRegion(SetChipRegion), roi);
                return;
            }
            meaFieldView.ChipRegion = roi;
        }
        public void SetDefaultRoi()
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetDefaultRoi(SetDefaultRoi));
                return;
            }

            // All ROIs are removed first, so the default trace ROI ends up as the only one. This
            // passes true, unlike RemoveRois, which passes false.
            meaFieldView.MeaField.Settings.RemoveRois(true);

            meaFieldView.MeaField.Settings.SetTraceDefaultRoi();
        }

        public void SetRois(IEnumerable<Tuple<SettingsRoi.enRoiType, Roi>> rois)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetRois(SetRois), rois);
                return;
            }

            meaFieldView.MeaField.Settings.SetRois(rois);
        }

        public void RemoveRois()
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateRemoveRois(RemoveRois));
                return;
            }
            meaFieldView.MeaField.Settings.RemoveRois(false);
        }

        /// <summary>
        /// Sets Control.Enabled, which also disables the toolstrip and the map view inside this
        /// control.
        /// </summary>
        public void Enable(bool enable)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateEnable(Enable), enable);
                return;
            }
            Enabled = enable;
        }
        public void Reset()
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateReset(Reset));
                return;
            }
            meaFieldView.MeaField.Reset();
        }

        /// <summary>
        /// Passes the bitmap and the force flag straight to the MeaField.
        /// </summary>
        public void SetMap(Bitmap bm, bool forceUpdate)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetMap(SetMap), bm, forceUpdate);
                return;
            }
            meaFieldView.MeaField.SetMap(bm, forceUpdate);
        }
        public void ClearMap()
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateClearMap(ClearMap));
                return;
            }
            meaFieldView.MeaField.ClearMap();
        }

        /// <summary>
        /// NumericUpDown throws ArgumentOutOfRangeException for a value outside 0 to 99. A value
        /// that differs from the current one raises EvtActivityThreshold.
        /// </summary>
        public void SetToolStripActivityThreshold(decimal factor)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetToolStripActivityThreshold(SetToolStripActivityThreshold), factor);
                return;
            }
            toolStripNumericUpDownActivityThreshold.NumericUpDownControl.Value = factor;
        }

        /// <summary>
        /// The value is given in SignalUnit. An accepted value that differs from the current one
        /// raises EvtColorMapMinMax through ValueChanged.
        /// </summary>
        public void SetToolStripColorMapMax(long value)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetToolStripColorMapMax(SetToolStripColorMapMax), value);
                return;
            }
            // Converts the value from signal units into colour-map units. For example, a
            // signal exponent of -6 and a colour-map exponent of -3 give scale = 10^-3, so 5000
            // becomes 5. Scaled values outside the spinner's Minimum..Maximum are dropped without
            // an error, so the displayed range stays unchanged.
            decimal scale = (decimal)Math.Pow(10, SignalUnit.Exponent - colorMapUnit.Exponent);
            if (scale * value >= toolStripNumericUpDownColorMapMinMax.NumericUpDownControl.Minimum &&
              scale * value <= toolStripNumericUpDownColorMapMinMax.NumericUpDownControl.Maximum)
            {
                toolStripNumericUpDownColorMapMinMax.NumericUpDownControl.Value = scale * value;
            }
        }
        /// <summary>
        /// The constructor calls this with the labels "Min" and "Max" and a white-only palette.
        /// </summary>
        public void SetLegend(string labelMin, string labelMax, List<Color> colorPalette)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetLegend(SetLegend), labelMin, labelMax, colorPalette);
                return;
            }
            // Only the map view's legend changes here.
            meaFieldView.SetLegend(labelMin, labelMax, colorPalette);
        }
        public void SetLegendVisible(bool visible)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetLegendVisible(SetLegendVisible), visible);
                return;
            }
            meaFieldView.SetLegendVisible(visible);
        }

        /// <summary>
        /// If the current value is below the new minimum, NumericUpDown raises it to that minimum,
        /// which raises EvtColorMapMinMax.
        /// </summary>
        public void SetRangeDecimalPlaces(int places)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetRangeDecimalPlaces(SetRangeDecimalPlaces), places);
                return;
            }

            // The step and the lower bound follow the number of decimal places. For example,
            // places = 2 gives step = 0.01, and places = 0 gives step = 1, which matches the
            // constructor's minimum of 1.
            toolStripNumericUpDownColorMapMinMax.NumericUpDownControl.DecimalPlaces = places;
            // The loop divides in decimal, so step is exact, for example 0.001 for three places. A
            // negative count leaves step at 1.
            decimal step = 1;
            for (int i = 0; i < places; ++i)
            {
                step /= 10;
            }
            toolStripNumericUpDownColorMapMinMax.NumericUpDownControl.Increment = step;
            // A minimum of step keeps the range above zero at every precision.
            toolStripNumericUpDownColorMapMinMax.NumericUpDownControl.Minimum = step;
        }

        #endregion

        #endregion

        #region Private Members

        /// <summary>
        /// Control Events
        /// </summary>
        private void OnMeaFieldEvtChipRegion(MeaField.ChipRegionEventArgs e)
        {
            // The event is raised again only when there are subscribers. With no subscribers,
            // nothing happens.
            if (EvtChipRegion != null)
            {
                EvtChipRegion(e);
            }
        }
        private void OnMeaFieldEvtMousePosition(MeaField.MousePositionEventArgs e)
        {
            // Only the position label changes here. No public event is raised.
            SetToolStripElementPositionLabel(e.Position);
        }

        private void OnMeaFieldEvtROICursorSize(MeaField.RoiCursorEventArgs e)
        {
            if (EvtRoiCursorSize != null)
            {
                EvtRoiCursorSize(e);
            }
        }

        private void OnMeaFieldEvtExploreMousePosition(MeaField.MousePositionEventArgs e)
        {
            if (EvtExploreMousePosition != null)
            {
                EvtExploreMousePosition(e);
            }
        }
        private void OnMeaFieldEvtROICursorSelect(MeaField.RoiCursorEventArgs e)
        {
            // Records the region at selection time. EvtRoiCursorPos later reports it as the
            // previous region.
            selectedSensorRegion = e.SensorRegion;
            SetToolStripROICursorLabel(e.ID, e.SensorRegion);
        }
        private void OnMeaFieldEvtROICursorMove(MeaField.RoiCursorEventArgs e)
        {
            // A move updates only the label. It does not change selectedSensorRegion.
            SetToolStripROICursorLabel(e.ID, e.SensorRegion);
        }
        private void OnMeaFieldEvtROICursorPos(MeaField.RoiCursorEventArgs e)
        {
            // selectedSensorRegion is not refreshed here. Several position events without a new
            // selection all report the same previous region, or an empty Roi if no cursor was ever
            // selected.
            SetToolStripROICursorLabel(e.ID, e.SensorRegion);

            if (EvtRoiCursorPos != null)
            {
                EvtRoiCursorPos(new RoiCursorPosEventArgs(e.ID, selectedSensorRegion, e.SensorRegion));
            }
        }
        private void OnMeaFieldEvtROICursorRemoved(MeaField.RoiCursorEventArgs e)
        {
            if (EvtRoiCursorRemove != null)
            {
                EvtRoiCursorRemove(e);
            }
        }
        private void OnMeaFieldEvtROICursorAdded(MeaField.RoiCursorEventArgs e)
        {
            // Clears the green highlight that OnToolStripButtonAddROICursorClick set, so the
            // highlight marks only an add that is still pending.
            toolStripButtonAddROICursor.BackColor = SystemColors.Control;
            SetToolStripROICursorLabel(e.ID, e.SensorRegion);

            if (EvtRoiCursorAdd != null)
            {
                EvtRoiCursorAdd(e);
            }
        }

        private void OnMeaFieldEvtSetRois(SettingsRois.SetRoisEventArgs e)
        {
            if (EvtSetRois != null)
                EvtSetRois(e);
        }

        private void OnMeaFieldEvtRemoveRois(SettingsRois.RemoveRoisEventArgs e)
        {
            if (EvtRemoveRois != null)
                EvtRemoveRois(e);
        }

        /// <summary>
        /// Off switches to SingleSensors, and any other mode switches to Off. For example, after
        /// construction the mode is MultipleSensors, so the first click gives Off and the second
        /// gives SingleSensors.
        /// </summary>
        private void OnToolStripButtonSelectSensorsOnOffClick(object sender, EventArgs e)
        {
            if (RoiSelectionMode == MeaField.enSelectionMode.Off)
            {
                RoiSelectionMode = MeaField.enSelectionMode.SingleSensors;
            }
            else
            {
                RoiSelectionMode = MeaField.enSelectionMode.Off;
            }
        }

        private void OnToolStripButtonSelectSensorsAutomaticClick(object sender, EventArgs e)
        {
            // No local state changes. The host decides what automatic selection does.
            if (EvtControl != null)
            {
                EvtControl(new ControlEventArgs(enCommand.SelectSensorsAutomatic));
            }
        }

        private void OnToolStripButtonSelectSensorsRemoveClick(object sender, EventArgs e)
        {
            // Removes ROIs with the argument true, the same call SetDefaultRoi makes before adding
            // its default.
            meaFieldView.MeaField.Settings.RemoveRois(true);
        }


        private void OnToolStripButtonAddROICursorClick(object sender, EventArgs e)
        {
            // With the stored mode Off, the button does nothing.
            if (RoiSelectionMode == MeaField.enSelectionMode.Off)
            {
                return;
            }
            // Puts the MeaField into the stored mode and turns the button green. The highlight
            // stays until the MeaField raises EvtROICursorAdded.
            meaFieldView.MeaField.SelectionMode = RoiSelectionMode;
            toolStripButtonAddROICursor.BackColor = Color.LightGreen;
        }
        private void OnToolStripButtonSetROICursorClick(object sender, EventArgs e)
        {
            // A null result means no ROI matches the selected ID, so no dialog opens. The dialog
            // then receives the same ROI through the SettingsRois property, which reads the same
            // MeaField settings.
            var roi = meaFieldView.MeaField.Settings.GetRoi(meaFieldView.MeaField.SelectedROICursorID);
            if (roi == null)
                return;

            DlgSetROICursor dlg = new DlgSetROICursor(SettingsRois.GetRoi(meaFieldView.MeaField.SelectedROICursorID));
            // In SingleSensors mode the dialog's size controls are turned off.
            if (RoiSelectionMode == MeaField.enSelectionMode.SingleSensors)
                dlg.EnableUISize = false;
            // Puts the dialog's top-left corner one dialog height above the mouse pointer, so its
            // bottom edge lines up with the pointer. ShowDialog blocks until the dialog closes.
            dlg.Location = new Point(Cursor.Position.X, Cursor.Position.Y - dlg.Height);
            dlg.ShowDialog();
        }

        private void OnToolStripButtonSetSingleRoiCursorClick(object sender, EventArgs e)
        {
            // Behaves the same as OnToolStripButtonSetROICursorClick, but for the single-ROI
            // button.
            var roi = meaFieldView.MeaField.Settings.GetRoi(meaFieldView.MeaField.SelectedROICursorID);
            if (roi == null)
                return;

            DlgSetROICursor dlg = new DlgSetROICursor(SettingsRois.GetRoi(meaFieldView.MeaField.SelectedROICursorID));
            if (RoiSelectionMode == MeaField.enSelectionMode.SingleSensors)
                dlg.EnableUISize = false;
            dlg.Location = new Point(Cursor.Position.X, Cursor.Position.Y - dlg.Height);
            dlg.ShowDialog();
        }

        private void OnToolStripButtonRemoveROICursorClick(object sender, EventArgs e)
        {
            // Removes the ROI with the currently selected cursor ID. Any public event follows from
            // the MeaField's EvtROICursorRemoved.
            meaFieldView.MeaField.Settings.RemoveRoi(meaFieldView.MeaField.SelectedROICursorID);
        }
        private void OnToolStripNumericUpDownActivityThreshold_ValueChanged(object sender, EventArgs e)
        {
            // Reads Value from the toolstrip wrapper, not from its inner NumericUpDownControl.
            if (EvtActivityThreshold != null)
            {
                EvtActivityThreshold(new ActivityThresholdEventArgs(toolStripNumericUpDownActivityThreshold.Value));
            }
        }

        private void OnToolStripButtonSettingsClick(object sender, EventArgs e)
        {
            if (EvtControl != null)
            {
                EvtControl(new ControlEventArgs(enCommand.Settings));
            }
        }
        private void OnToolStripNumericUpDownColorMapMinMax_ValueChanged(object sender, EventArgs e)
        {
            // Reads Value from the toolstrip wrapper, in colour-map units.
            if (EvtColorMapMinMax != null)
            {
                EvtColorMapMinMax(new ColorMapMinMaxEventArgs(toolStripNumericUpDownColorMapMinMax.Value));
            }
        }
        private void OnToolStripButtonSensorSelectClick(object sender, EventArgs e)
        {
            // Writes the MeaField's mode directly without updating roiSelectionMode. The
            // RoiSelectionMode getter and the on/off highlight therefore keep the earlier mode.
            meaFieldView.MeaField.SelectionMode = MeaField.enSelectionMode.SensorArray;
        }

        private void OnToolStripButtonSensorSelectAllClick(object sender, EventArgs e)
        {
            // An ID of -1 means no cursor is selected, and that case adds a new SensorSelectionRoi
            // covering the whole chip region. Otherwise the selected ROI is resized to the chip
            // region.
            if (meaFieldView.MeaField.SelectedROICursorID == -1)
            {
                meaFieldView.MeaField.Settings.AddRoi(SettingsRoi.enRoiType.SensorSelectionRoi, meaFieldView.MeaField.ChipRegion);
            }
            else
            {
                meaFieldView.MeaField.Settings.GetRoi(meaFieldView.MeaField.SelectedROICursorID).SensorRegion = meaFieldView.MeaField.ChipRegion;
            }
        }
        private void SetToolStripROICursorLabel(int id, Roi region)
        {
            // For example, ID -1 shows "ROI " and ID 3 shows "ROI 3". The region argument does not
            // change the text.
            if (id == -1)
            {
                toolStripLabelROICursor.Text = "ROI ";
            }
            else
            {
                toolStripLabelROICursor.Text = "ROI " + id;
            }
        }
        private void SetToolStripElementPositionLabel(Point position)
        {
            {
                // Coordinates are shown only when both are nonzero. For example, (5,0) and (0,0)
                // both show "---".
                if (position.X != 0 && position.Y != 0)
                {
                    toolStripLabelCurrentElectrodePosition.Text = "(" + position.X + "," + position.Y + ")";
                }
                else
                {
                    toolStripLabelCurrentElectrodePosition.Text = "---";
                }
            }
        }


        /// <summary>
        /// Invoke needs these delegate types. Each one matches the signature of the public method
        /// it re-runs on the UI thread.
        /// </summary>
        private delegate void DelegateClearMap();
        private delegate void DelegateEnable(bool enable);
        private delegate void DelegateRemoveRois();
        private delegate void DelegateReset();
        private delegate void DelegateSetChipRegion(Roi roi);
        private delegate void DelegateSetDefaultRoi();
        private delegate void DelegateSetLegend(string labelMin, string labelMax, List<Color> colorPalette);
        private delegate void DelegateSetLegendVisible(bool visible);
        private delegate void DelegateSetMap(Bitmap bm, bool forceUpdate);
        private delegate void DelegateSetRangeDecimalPlaces(int places);
        private delegate void DelegateSetRois(IEnumerable<Tuple<SettingsRoi.enRoiType, Roi>> rois);
        private delegate void DelegateSetToolStripActivityThreshold(decimal factor);
        private delegate void DelegateSetToolStripColorMapMax(long value);

        /// <summary>
        /// Disposes the designer container if there is one, then the base class. The base Control
        /// disposes child controls, including the panel and the meaFieldView added to it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Holds the mode that the add-ROI button and EnableAutoRoiSelection apply. The MeaField's
        /// own SelectionMode can differ from it.
        /// </summary>
        private MeaField.enSelectionMode roiSelectionMode;

        /// <summary>
        /// Created at field initialization so the constructor body can wire its events before
        /// adding it to the panel.
        /// </summary>
        private MeaFieldView meaFieldView = new MeaFieldView();

        /// <summary>
        /// The ColorMapUnit setter overwrites this value, and SetToolStripColorMapMax reads its
        /// exponent.
        /// </summary>
        private Unit colorMapUnit = new Unit(enUnit.none, 0);
        /// <summary>
        /// Defaults to true, so showing the select-sensors group also shows the automatic button
        /// unless the host turns it off.
        /// </summary>
        private bool selectSensorsSettingsVisible = true;

        /// <summary>
        /// Starts empty until the first cursor selection.
        /// </summary>
        private Roi selectedSensorRegion = new Roi();

        #endregion

        /// <summary>
        /// Of these commands, this class raises only Settings and SelectSensorsAutomatic.
        /// </summary>
        public enum enCommand
        {
            Settings,
            ExploreOn,
            ExploreOff,
            ActivityMaxAmplitude,
            ActivityMeanAmplitude,
            ActivitySpikeCount,
            SelectSensorArray,
            SelectAllSensors,
            SelectSensorsAutomatic
        };

        /// <summary>
        /// All values are set in the constructor and cannot change afterwards, because the setters
        /// are private.
        /// </summary>
        public class RoiCursorPosEventArgs : EventArgs
        {
            public int ID { get; private set; }
            public Roi PreviousSensorRegion { get; private set; }
            public Roi NewSensorRegion { get; private set; }

            public RoiCursorPosEventArgs(int id, Roi previousSensorRegion, Roi newSensorRegion)
            {
                ID = id;
                PreviousSensorRegion = previousSensorRegion;
                NewSensorRegion = newSensorRegion;
            }
        }

        public class ActivityThresholdEventArgs : EventArgs
        {
            /// <summary>
            /// The threshold spinner's value, from 0 to 99 in steps of 0.1.
            /// </summary>
            public decimal Factor { get; private set; }
            public ActivityThresholdEventArgs(decimal factor) { Factor = factor; }
        }

        public class ColorMapMinMaxEventArgs : EventArgs
        {
            /// <summary>
            /// The range spinner's value in ColorMapUnit. It is at least the current minimum, which
            /// is 1, or the step after SetRangeDecimalPlaces.
            /// </summary>
            public decimal MinMax { get; private set; }
            public ColorMapMinMaxEventArgs(decimal minmax) { MinMax = minmax; }
        }

        public class ControlEventArgs : EventArgs
        {
            /// <summary>
            /// Tells the host which toolstrip button produced the event.
            /// </summary>
            public enCommand Command { get; private set; }
            public ControlEventArgs(enCommand command) { Command = command; }
        }
    }
}
