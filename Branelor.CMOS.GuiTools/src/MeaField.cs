/*
 * Shows a sensor activity bitmap as a grid of square cells and overlays ROI cursors that mirror
 * the ROIs held in a SettingsRois instance. SizePlot derives the cell size from the control size
 * and the visible chip region, rescales the map, and rebuilds each cursor's pixel region from its
 * sensor region in Settings. Sensor2Pixel and Pixel2Sensor convert between 1-based sensor
 * coordinates and pixels. Changes flow both ways: Settings events add, update or remove cursors
 * here, while mouse input, depending on the selection mode, drags cursors and their borders (mode
 * Off) or adds and removes ROIs through Settings. The mouse handlers share the press, drag and
 * rubber band fields, so each drag relies on OnMouseDown having set them first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Branelor.CMOS.Base;



namespace Branelor.CMOS.GuiTools
{
    public class MeaField : Panel
    {

        /// <summary>
        /// Carries the new visible chip region together with the ROI settings when ChipRegion is
        /// assigned.
        /// </summary>
        public class ChipRegionEventArgs : EventArgs
        {
            public Roi Region { get; private set; }
            public SettingsRois SettingsRois { get; private set; }

            public ChipRegionEventArgs(Roi region, SettingsRois settingsRois)
            {
                this.Region = region;
                this.SettingsRois = settingsRois;
            }
        }

        /// <summary>
        /// Identifies a cursor by its ROI ID and reports its region in 1-based sensor coordinates.
        /// When no cursor is left selected, the ID is -1 and the region is an empty Roi.
        /// </summary>
        public class RoiCursorEventArgs : EventArgs
        {
            public int ID { get; private set; }
            public Roi SensorRegion { get; private set; }

            public RoiCursorEventArgs(int id, Roi sensorRegion)
            {
                this.ID = id;
                this.SensorRegion = sensorRegion;
            }
        }


        
        /// <summary>
        /// Off lets existing cursors be dragged and resized. SingleSensors adds or removes one-cell
        /// ROIs by clicking. MultipleSensors and SensorArray add an ROI from a dragged rubber band.
        /// </summary>
        public enum enSelectionMode { Off, SingleSensors, MultipleSensors, SensorArray };
        /// <summary>
        /// Names the cursor edge being dragged, passed to ResizeRoiCursor.
        /// </summary>
        private enum enBorder { Left, Top, Right, Bottom }



        #region Events
        
        public event Action<ChipRegionEventArgs> EvtChipRegion;
        public event Action<RoiCursorEventArgs> EvtROICursorAdded;
        public event Action<RoiCursorEventArgs> EvtROICursorRemoved;
        /// <summary>
        /// Raised when a cursor's position is committed: on mouse release after a drag, or when
        /// SetRoi sees a new position.
        /// </summary>
        public event Action<RoiCursorEventArgs> EvtROICursorPos;
        /// <summary>
        /// Raised on every mouse move while a cursor is dragged, before the result is written to
        /// Settings.
        /// </summary>
        public event Action<RoiCursorEventArgs> EvtROICursorMove;
        public event Action<RoiCursorEventArgs> EvtROICursorSelect;
        /// <summary>
        /// Raised when a cursor's size is committed: on release after a border drag, or when SetRoi
        /// sees a new size.
        /// </summary>
        public event Action<RoiCursorEventArgs> EvtROICursorSize;
        public event Action<SettingsRois.SetRoisEventArgs> EvtSetRois;
        public event Action<SettingsRois.RemoveRoisEventArgs> EvtRemoveRois;

        public class MousePositionEventArgs : EventArgs
        {
            public Point Position { get; private set; }

            public MousePositionEventArgs(Point position)
            {
                Position = position;
            }
        }

        /// <summary>
        /// Reports the 1-based sensor under the pointer on every mouse move in any mode, and (0,0)
        /// when the pointer leaves.
        /// </summary>
        public event Action<MousePositionEventArgs> EvtMousePosition;
        /// <summary>
        /// Like EvtMousePosition, but raised only in SingleSensors mode.
        /// </summary>
        public event Action<MousePositionEventArgs> EvtExploreMousePosition;
        #endregion

        #region Properites

        public enSelectionMode SelectionMode
        {
            get { return selectionMode; }
            // Leaving a band mode clears any half-drawn band, so a stale origin does not leak into
            // the next drag. Entering SensorArray also deletes every SensorSelectionRoi from
            // Settings before a new array is drawn.
            set
            {
                selectionMode = value;
                     
                if (selectionMode == enSelectionMode.Off)
                {
                    // Off makes every cursor visible again, whatever its Visible setting was.
                    foreach (int id in roiCursors.Keys)
                        roiCursors[id].Visible = true;
                    Invalidate();
                }
                else if (selectionMode == enSelectionMode.MultipleSensors)
                {
                    drawRubberBand = false;
                    rubberBandOrigin = new Point();
                    rubberBandCurrent = new Point();
                }
                else if (selectionMode == enSelectionMode.SensorArray)
                {
                    drawRubberBand = false;
                    rubberBandOrigin = new Point();
                    rubberBandCurrent = new Point();
                    // Only ROIs of type SensorSelectionRoi are removed; trace ROIs stay.
                    foreach (int id in Settings.GetRoiIDs())
                        if (Settings.GetRoi(id).RoiType == SettingsRoi.enRoiType.SensorSelectionRoi)
                            Settings.RemoveRoi(id);
                    Invalidate();
                }
                else if (selectionMode == enSelectionMode.SingleSensors)
                {
                    drawRubberBand = false;
                    rubberBandOrigin = new Point();
                    rubberBandCurrent = new Point();
                }
            }
        }
        public bool EnableRoiResize { get; set; }
        public bool EnableMultibleRois { get; set; }
        public bool EnableAutoRoiSelection { get; set; }
        /// <summary>
        /// Holds the authoritative sensor regions; cursor pixel regions are recomputed from it in
        /// SizePlot.
        /// </summary>
        public SettingsRois Settings { get; private set; }
        
        public Roi ChipRegion
        {
            get { return visibleChipRegion; }
            set
            {
                // Shares settingsUpdate with AddRoiCursor's map scaling. SizePlot calls AdjustMap,
                // which takes the same lock again; C# locks are reentrant on the owning thread, so
                // this nesting does not block.
                lock (settingsUpdate)
                {
                    visibleChipRegion = value;
                    // A new region changes the cell size and the scaled map, so both are rebuilt
                    // before listeners hear of it.
                    SizePlot();
                    if (EvtChipRegion != null)
                        EvtChipRegion(new ChipRegionEventArgs(visibleChipRegion, Settings));
                }
            }
        }

        /// <summary>
        /// -1 means no cursor is selected. The value starts at 0 before any cursor exists. It is
        /// set by adding, clicking or removing cursors.
        /// </summary>
        public int SelectedROICursorID { get; private set; }

        #endregion

        #region Members

        /// <summary>
        /// Guards visibleChipRegion while the map is being scaled against it.
        /// </summary>
        private readonly object settingsUpdate = new object();
        /// <summary>
        /// The unscaled map, kept so it can be rescaled whenever the cell size changes.
        /// </summary>
        private Bitmap sensorActivityMap = new Bitmap(1, 1);
        /// <summary>
        /// Pixel width and height of one sensor cell; SizePlot keeps both at least 2.
        /// </summary>
        private Size sensorSize;
        private Roi visibleChipRegion;

        /// <summary>
        /// Cursors keyed by ROI ID, matching the IDs in Settings.
        /// </summary>
        readonly Dictionary<int, RoiCursor> roiCursors = new Dictionary<int, RoiCursor>();
        readonly Dictionary<int, SensorSelectionRect> sensorSelectionRects = new Dictionary<int, SensorSelectionRect>();


        private enSelectionMode selectionMode;

        private bool drawRubberBand;
        private Point rubberBandOrigin;
        private Point rubberBandCurrent;
        /// <summary>
        /// True between press and release; the band modes only draw while it is set.
        /// </summary>
        private bool mouseDown;
        /// <summary>
        /// Set by a band drag, so a click without movement adds no ROI; cleared at the end of every
        /// OnMouseUp.
        /// </summary>
        private bool roiMouseMoved;

        /// <summary>
        /// Last pointer position seen during a cursor drag, used to compute each move's delta.
        /// </summary>
        private Point mouseLastLocation;
        /// <summary>
        /// Only one of these five drag flags is set by a press in mode Off; OnMouseUp clears all of
        /// them.
        /// </summary>
        private bool moveROI;
        private bool moveROILeftBorder;
        private bool moveROITopBorder;
        private bool moveROIRightBorder;
        private bool moveROIBottomBorder;
        /// <summary>
        /// Pixel movement not yet applied because it is smaller than a cell. The remainder carries
        /// over between moves, so slow drags still add up to whole-cell steps.
        /// </summary>
        private Point diff;
        /// <summary>
        /// Marks that a drag changed a cursor, so OnMouseUp writes the result back to Settings.
        /// </summary>
        private bool roiCursorChanged;

        #endregion



        #region Public

        public MeaField()
        {
            // Settings events drive the cursor set from here on. Any ROI added to Settings,
            // including one added by this control's own mouse handling, arrives back through
            // OnSettingsEvtRoiAdded.
            Settings = new SettingsRois();
            Settings.EvtReset += new Action<SettingsRois.ResetEventArgs>(OnSettingsEvtReset);
            Settings.EvtRoiAdded += new Action<SettingsRoi.ResetEventArgs>(OnSettingsEvtRoiAdded);
            Settings.EvtRoiChanged += new Action<SettingsRoi.ResetEventArgs>(OnSettingsEvtRoiChanged);
            Settings.EvtRoiRemoved += new Action<SettingsRoi.ResetEventArgs>(OnSettingsEvtRoiRemoved);
            Settings.EvtSetRois += new Action<SettingsRois.SetRoisEventArgs>(OnSettingsEvtSetRois);
            Settings.EvtRemoveRois += new Action<SettingsRois.RemoveRoisEventArgs>(OnSettingsEvtRemoveRois);

            // Double buffering avoids flicker while the band and cursors are redrawn on each mouse
            // move.
            DoubleBuffered = true;
            BackColor = Color.White;
            BackgroundImageLayout = ImageLayout.None;

            visibleChipRegion = new Roi(1, 1, 65, 65);
            sensorSize = new Size(1, 1);
            selectionMode = enSelectionMode.Off;
            EnableRoiResize = true;
            EnableMultibleRois = true;
            EnableAutoRoiSelection = false;
            
            // Computes the first cell size from the panel's current size.
            SizePlot();
        }

        /// <summary>
        /// Creates a cursor for each ROI already in Settings. AddRoiCursor throws for an ID that
        /// already has a cursor, so this expects none of those IDs to be present yet.
        /// </summary>
        public void InitializeRois()
        {
            foreach(int id in Settings.GetRoiIDs())
                AddRoiCursor(Settings.GetRoi(id));
        }

        /// <summary>
        /// The bitmap is expected to have one pixel per sensor of the visible chip region;
        /// AdjustMap stretches it to whole cells.
        /// </summary>
        public void SetMap(Bitmap bm, bool forceUpdate)
        {
            sensorActivityMap = bm;
            BackgroundImage = AdjustMap(sensorActivityMap, sensorSize);

            // Update paints any pending invalid area at once instead of waiting for the message
            // loop.
            if (forceUpdate)
                Update();
        }

        public void ClearMap()
        {
            // A new bitmap starts fully transparent, so the panel's white background shows through
            // every cell.
            sensorActivityMap = new Bitmap(visibleChipRegion.Width, visibleChipRegion.Height);
            BackgroundImage = AdjustMap(sensorActivityMap, sensorSize);
            Invalidate();
        }

        /// <summary>
        /// Clears only the rubber band state; cursors and Settings are untouched.
        /// </summary>
        public void Reset()
        {
            drawRubberBand = false;
            rubberBandOrigin = new Point();
            rubberBandCurrent = new Point();
        }

        #endregion

        #region Private

        /// <summary>
        /// Scales the map to the visible region in whole cells. With 4-pixel cells and a 65 by 65
        /// region, the output is 260 by 260, and each source pixel becomes a 4 by 4 block. A
        /// non-positive cell size returns the input unchanged.
        /// </summary>
        private Bitmap AdjustMap(Bitmap bm, Size sensorSize)
        {
            lock (settingsUpdate)
            {
                if (sensorSize.Width > 0 && sensorSize.Height > 0)
                {
                    Bitmap output = new Bitmap(visibleChipRegion.Width * sensorSize.Width, visibleChipRegion.Height * sensorSize.Height);
                    Graphics g = Graphics.FromImage(output);
                    // Nearest neighbour keeps each sensor as one solid colour instead of blending
                    // neighbours.
                    g.InterpolationMode = InterpolationMode.NearestNeighbor;
                    // Half-pixel offset aligns source pixel centres with the cells, so edge cells
                    // are not cut in half.
                    g.PixelOffsetMode = PixelOffsetMode.Half;
                    g.DrawImage(bm, 0, 0, visibleChipRegion.Width * sensorSize.Width, visibleChipRegion.Height * sensorSize.Height);
                    g.Dispose();
                    return output;
                }
                else
                    return bm;
            }
        }

        private void OnSettingsEvtReset(SettingsRois.ResetEventArgs e)
        {
            InitializeRois();
        }

        private void OnSettingsEvtRoiAdded(SettingsRoi.ResetEventArgs e)
        {
            AddRoiCursor(e.Settings);
        }

        private void OnSettingsEvtRoiChanged(SettingsRoi.ResetEventArgs e)
        {
            SetRoi(e.Settings);
        }

        private void OnSettingsEvtRoiRemoved(SettingsRoi.ResetEventArgs e)
        {
            RemoveRoiCursor(e.Settings.RoiID);
        }

        /// <summary>
        /// Forwards to EvtRemoveRois only when the arguments ask for notification.
        /// </summary>
        private void OnSettingsEvtRemoveRois(SettingsRois.RemoveRoisEventArgs e)
        {
            // Keys are copied first, because entries cannot be removed from a Dictionary while it
            // is being enumerated. Unlike RemoveRoiCursor(int), this raises no per-cursor removal
            // or selection events; a removed selected cursor leaves no cursor selected (-1).
            List<int> idList = new List<int>(roiCursors.Keys);

            foreach(int id in idList)
                if (e.IDs.Contains(id))
                    roiCursors.Remove(id);
            // The key check also applies when no cursor was selected (-1), which simply keeps -1.
            if (!roiCursors.ContainsKey(SelectedROICursorID))
                SelectedROICursorID = -1;

            Invalidate();

            if (EvtRemoveRois != null && e.Notify)
                EvtRemoveRois(e);
        }

        /// <summary>
        /// Adds cursors for the new IDs, then forwards the event unchanged.
        /// </summary>
        private void OnSettingsEvtSetRois(SettingsRois.SetRoisEventArgs e)
        {
            SetRoisCursors(e.Settings);

            if(EvtSetRois != null)
                EvtSetRois(e);
        }
        
        /// <summary>
        /// Builds the cursor in pixel space from the ROI's sensor region and copies its style. The
        /// new cursor becomes the selected one before EvtROICursorAdded fires, so listeners see it
        /// as selected.
        /// </summary>
        private void AddRoiCursor(SettingsRoi settings)
        {
            // A second cursor with the same ID would break the one-to-one map with Settings.
            if (roiCursors.ContainsKey(settings.RoiID))
                throw new ArgumentException("ROI Cursor with ID " + settings.RoiID + " already exists.");

            SelectedROICursorID = settings.RoiID;

            Roi pixelRegion = Sensor2Pixel(settings.SensorRegion);
            // The control size is passed as the cursor's parent size; SizePlot refreshes it on
            // resize.
            RoiCursor newCursor = new RoiCursor(settings.RoiID, pixelRegion, Size);
            
            newCursor.Color = settings.Color;
            newCursor.Visible = settings.Visible;
            newCursor.ShowCrossHairLines = settings.ShowCrossHairLines;
            newCursor.PenWidth = settings.PenWidth;
            newCursor.DashStyle = settings.DashStyle;
            newCursor.RectFillColor = settings.RectFillColor;
            newCursor.RectFillColorAlpha = settings.RectFillColorAlpha;

            roiCursors.Add(settings.RoiID, newCursor);
            Invalidate();

            if(EvtROICursorAdded != null)
                EvtROICursorAdded(new RoiCursorEventArgs(SelectedROICursorID, settings.SensorRegion));
        }

        /// <summary>
        /// Unlike AddRoiCursor, this skips IDs that already have a cursor instead of throwing,
        /// leaves existing cursors unchanged and raises no added events. The last new ID enumerated
        /// ends up selected.
        /// </summary>
        private void SetRoisCursors(Dictionary<int, SettingsRoi> settings)
        {
            foreach (SettingsRoi roiSettings in settings.Values)
            {
                if (!roiCursors.ContainsKey(roiSettings.RoiID))
                {
                    SelectedROICursorID = roiSettings.RoiID;
                    Roi pixelRegion = Sensor2Pixel(roiSettings.SensorRegion);
                    RoiCursor newCursor = new RoiCursor(roiSettings.RoiID, pixelRegion, Size);

                    newCursor.Color = roiSettings.Color;
                    newCursor.Visible = roiSettings.Visible;
                    newCursor.ShowCrossHairLines = roiSettings.ShowCrossHairLines;
                    newCursor.PenWidth = roiSettings.PenWidth;
                    newCursor.DashStyle = roiSettings.DashStyle;
                    newCursor.RectFillColor = roiSettings.RectFillColor;
                    newCursor.RectFillColorAlpha = roiSettings.RectFillColorAlpha;

                    roiCursors.Add(roiSettings.RoiID, newCursor);
                }
            }

            Invalidate();
        }

        /// <summary>
        /// Unknown IDs are ignored. After removal, selection moves to the first remaining key in
        /// dictionary order, or to -1 with an empty region when none remain, and EvtROICursorSelect
        /// reports the new choice.
        /// </summary>
        private void RemoveRoiCursor(int id)
        {
            if (roiCursors.ContainsKey(id))
            {
                // Converted before removal, because the cursor's pixel region is gone afterwards.
                Roi removedRegion = Pixel2Sensor(roiCursors[id].PixelRegion);
                roiCursors.Remove(id);
                if(EvtROICursorRemoved != null)
                    EvtROICursorRemoved(new RoiCursorEventArgs(id, removedRegion));

                List<int> ids = new List<int>(roiCursors.Keys);
                if(ids.Count>0)
                {
                    SelectedROICursorID = ids[0];
                    if (EvtROICursorSelect != null)
                    {
                        Roi sensorRegion = Pixel2Sensor(roiCursors[SelectedROICursorID].PixelRegion);
                        EvtROICursorSelect(new RoiCursorEventArgs(SelectedROICursorID, sensorRegion));
                    }
                }
                else
                {
                    SelectedROICursorID = -1;
                    if (EvtROICursorSelect != null)
                        EvtROICursorSelect(new RoiCursorEventArgs(SelectedROICursorID, new Roi()));
                }
                Invalidate();
            }
        }

        /// <summary>
        /// Drops every cursor without raising removal or selection events.
        /// </summary>
        private void RemoveRoiCursor()
        {
            roiCursors.Clear();

            SelectedROICursorID = -1;

            Invalidate();
        }

        /// <summary>
        /// Applies a changed ROI from Settings to its cursor. Position and size are compared
        /// separately, so a move raises EvtROICursorPos and a resize raises EvtROICursorSize, in
        /// that order. The position event reports the new origin with the old size, because the
        /// size is applied afterwards.
        /// </summary>
        private void SetRoi(SettingsRoi roi)
        {
            if (roiCursors.ContainsKey(roi.RoiID))
            {
                Roi pixelRegion = Sensor2Pixel(roi.SensorRegion);

                if (pixelRegion.Left != roiCursors[roi.RoiID].PixelRegion.Left || pixelRegion.Top != roiCursors[roi.RoiID].PixelRegion.Top)
                {
                    roiCursors[roi.RoiID].PixelRegion.Left = pixelRegion.Left;
                    roiCursors[roi.RoiID].PixelRegion.Top = pixelRegion.Top;

                    Roi sensorRegion = Pixel2Sensor(roiCursors[roi.RoiID].PixelRegion);

                    if (EvtROICursorPos != null) 
                        EvtROICursorPos(new RoiCursorEventArgs(roi.RoiID, sensorRegion));
                }

                if (pixelRegion.Width != roiCursors[roi.RoiID].PixelRegion.Width || pixelRegion.Height != roiCursors[roi.RoiID].PixelRegion.Height)
                {
                    roiCursors[roi.RoiID].PixelRegion.Width = pixelRegion.Width;
                    roiCursors[roi.RoiID].PixelRegion.Height = pixelRegion.Height;

                    Roi sensorRegion = Pixel2Sensor(roiCursors[roi.RoiID].PixelRegion);
                    
                    if (EvtROICursorSize != null) 
                        EvtROICursorSize(new RoiCursorEventArgs(roi.RoiID, sensorRegion));
                }

                // Style is copied whether or not the geometry changed.
                roiCursors[roi.RoiID].Color = roi.Color;
                roiCursors[roi.RoiID].ShowCrossHairLines = roi.ShowCrossHairLines;
                roiCursors[roi.RoiID].Visible = roi.Visible;
                roiCursors[roi.RoiID].DashStyle = roi.DashStyle;
                roiCursors[roi.RoiID].RectFillColor = roi.RectFillColor;
                roiCursors[roi.RoiID].PenWidth = roi.PenWidth;

                Invalidate();
            }
        }

        /// <summary>
        /// Moves a cursor only in whole-cell steps. With 4-pixel cells and an accumulated diff.X of
        /// 9, x becomes 8 and 1 pixel stays in diff. A diff of exactly 4 does not move yet, because
        /// the test is strictly greater. Integer division truncates toward zero, so -9 moves -8 and
        /// leaves -1.
        /// </summary>
        private void PositionRoiCursor(int cursorID, Point mouseLocation)
        {
            if (roiCursors.ContainsKey(cursorID))
            {
                diff.X += mouseLocation.X - mouseLastLocation.X;
                diff.Y += mouseLocation.Y - mouseLastLocation.Y;
                mouseLastLocation.X = mouseLocation.X;
                mouseLastLocation.Y = mouseLocation.Y;

                // Once either axis passes a cell, both axes step by their whole-cell part, which
                // is 0 for an axis still under one cell.
                if (Math.Abs(diff.X) > sensorSize.Width || Math.Abs(diff.Y) > sensorSize.Height)
                {
                    int x = diff.X / sensorSize.Width * sensorSize.Width;
                    int y = diff.Y / sensorSize.Height * sensorSize.Height;
                    diff.X = diff.X % sensorSize.Width;
                    diff.Y = diff.Y % sensorSize.Height;

                    roiCursors[cursorID].PixelRegion.Left += x;
                    roiCursors[cursorID].PixelRegion.Top += y;

                    // Clamps the cursor into the panel; the left and top checks run before the
                    // right and bottom ones.
                    if (roiCursors[cursorID].PixelRegion.Left < 0)
                        roiCursors[cursorID].PixelRegion.Left = 0;
                    if (roiCursors[cursorID].PixelRegion.Top < 0)
                        roiCursors[cursorID].PixelRegion.Top = 0;
                    if (roiCursors[cursorID].PixelRegion.Right > Width)
                        roiCursors[cursorID].PixelRegion.Left = Width - roiCursors[cursorID].PixelRegion.Width;
                    if (roiCursors[cursorID].PixelRegion.Bottom > Height)
                        roiCursors[cursorID].PixelRegion.Top = Height - roiCursors[cursorID].PixelRegion.Height;
                }

                Invalidate();
            }
        }

        /// <summary>
        /// Moves one edge in whole-cell steps, accumulating delta in diff like PositionRoiCursor.
        /// The cursor ID must exist both here and in Settings, as it is looked up without a check.
        /// A change is applied only if the cursor stays at least one cell wide and high and the
        /// cell count stays within the ROI's MaxSensorsPerRoi. It returns the selected cursor's
        /// region.
        /// </summary>
        private Roi ResizeRoiCursor(int cursorID, enBorder border, Point mouseLocation)
        {
            diff.X += mouseLocation.X - mouseLastLocation.X;
            diff.Y += mouseLocation.Y - mouseLastLocation.Y;
            mouseLastLocation.X = mouseLocation.X;
            mouseLastLocation.Y = mouseLocation.Y;

            if (Math.Abs(diff.X) > sensorSize.Width || Math.Abs(diff.Y) > sensorSize.Height)
            {
                int x = diff.X / sensorSize.Width * sensorSize.Width;
                int y = diff.Y / sensorSize.Height * sensorSize.Height;
                diff.X = diff.X % sensorSize.Width;
                diff.Y = diff.Y % sensorSize.Height;

                if (border == enBorder.Left)
                {
                    // A left edge moved by x shifts Left by x and shrinks Width by x. With 4-pixel
                    // cells, a 20 by 8 region and x = -4, the width becomes 24, giving 6 by 2 = 12
                    // sensors; the step is applied only if MaxSensorsPerRoi is at least 12.
                    if (roiCursors[cursorID].PixelRegion.Width - x >= sensorSize.Width && Settings.GetRoi(cursorID).MaxSensorsPerRoi >= CalculateSensorsPerRoi(roiCursors[cursorID].PixelRegion.Width - x, roiCursors[cursorID].PixelRegion.Height, sensorSize))
                    {
                        roiCursors[cursorID].PixelRegion.Left += x; 
                        roiCursors[cursorID].PixelRegion.Width -= x;    
                    }
                }
                else if (border == enBorder.Top)
                {
                    if (roiCursors[cursorID].PixelRegion.Height - y >= sensorSize.Height && Settings.GetRoi(cursorID).MaxSensorsPerRoi >= CalculateSensorsPerRoi(roiCursors[cursorID].PixelRegion.Width, roiCursors[cursorID].PixelRegion.Height - y, sensorSize))
                    {
                        roiCursors[cursorID].PixelRegion.Top += y; 
                        roiCursors[cursorID].PixelRegion.Height -= y;
                    }
                }
                else if (border == enBorder.Right)
                {
                    // The right and bottom edges change only the size, so the origin stays put.
                    if (roiCursors[cursorID].PixelRegion.Width + x >= sensorSize.Width && Settings.GetRoi(cursorID).MaxSensorsPerRoi >= CalculateSensorsPerRoi(roiCursors[cursorID].PixelRegion.Width + x, roiCursors[cursorID].PixelRegion.Height, sensorSize))
                    {
                        roiCursors[cursorID].PixelRegion.Width += x;
                    }
                }
                else if (border == enBorder.Bottom)
                {
                    if (roiCursors[cursorID].PixelRegion.Height + y >= sensorSize.Height && Settings.GetRoi(cursorID).MaxSensorsPerRoi >= CalculateSensorsPerRoi(roiCursors[cursorID].PixelRegion.Width, roiCursors[cursorID].PixelRegion.Height + y, sensorSize))
                    {
                        roiCursors[cursorID].PixelRegion.Height += y;
                    }
                }

                // Same clamping as in PositionRoiCursor, applied after any edge change.
                if (roiCursors[cursorID].PixelRegion.Left < 0)
                    roiCursors[cursorID].PixelRegion.Left = 0;
                if (roiCursors[cursorID].PixelRegion.Top < 0)
                    roiCursors[cursorID].PixelRegion.Top = 0;
                if (roiCursors[cursorID].PixelRegion.Right > Width)
                    roiCursors[cursorID].PixelRegion.Left = Width - roiCursors[cursorID].PixelRegion.Width;
                if (roiCursors[cursorID].PixelRegion.Bottom > Height)
                    roiCursors[cursorID].PixelRegion.Top = Height - roiCursors[cursorID].PixelRegion.Height;
            }

            Invalidate();

            return roiCursors[SelectedROICursorID].PixelRegion;
        }

        /// <summary>
        /// Counts whole cells only; partial cells are dropped. A 22 by 8 pixel area with 4-pixel
        /// cells counts 5 by 2 = 10 sensors.
        /// </summary>
        private int CalculateSensorsPerRoi(int width, int height, Size sensorSize)
        {
            return (width / sensorSize.Width) * (height / sensorSize.Height);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            mouseDown = true;

            // In SingleSensors mode, a press on a cursor or its border selects that cursor; adding
            // or removing ROIs happens on release.
            if(SelectionMode == enSelectionMode.SingleSensors)
            {
                drawRubberBand = false;
                
                // Only the first hit in dictionary order is taken, so overlapping cursors resolve
                // to the earliest entry.
                foreach(KeyValuePair<int, RoiCursor> keyValuePair in roiCursors)
                {
                    if(keyValuePair.Value.ContainesWithBorder(e.X, e.Y))
                    {
                        SelectedROICursorID = keyValuePair.Value.ID;

                        Roi sensorRegion = Pixel2Sensor(keyValuePair.Value.PixelRegion);

                        if (EvtROICursorSelect != null) 
                            EvtROICursorSelect.Invoke(new RoiCursorEventArgs(SelectedROICursorID, sensorRegion));

                        moveROI = true;
                        break;
                    }
                }
            }
            else if (SelectionMode == enSelectionMode.MultipleSensors || SelectionMode == enSelectionMode.SensorArray)
            {
                // The origin is snapped down to the start of the pressed cell. Together with the
                // rounding up in OnMouseMove, GetSensorRegion makes the band cover whole sensors
                // from the press cell to the pointer cell in every direction.
                rubberBandOrigin.X = e.X - e.X % sensorSize.Width;
                rubberBandOrigin.Y = e.Y - e.Y % sensorSize.Height;               
            }
            else
            {
                // Seeds the drag origin so the first OnMouseMove delta is measured from the press
                // point.
                mouseLastLocation.X = e.X;
                mouseLastLocation.Y = e.Y;

                foreach (KeyValuePair<int, RoiCursor> keyValuePair in roiCursors)
                {
                    // For each cursor, the interior is tested before its borders, and the first
                    // hit ends the search. Only an interior hit raises EvtROICursorSelect;
                    // grabbing a border selects the cursor silently.
                    if (keyValuePair.Value.Containes(e.X, e.Y))
                    {
                        SelectedROICursorID = keyValuePair.Value.ID;

                        Roi sensorRegion = Pixel2Sensor(keyValuePair.Value.PixelRegion);

                        if (EvtROICursorSelect != null)
                            EvtROICursorSelect.Invoke(new RoiCursorEventArgs(SelectedROICursorID, sensorRegion));

                        moveROI = true;
                        break;
                    }
                    else if (EnableRoiResize && keyValuePair.Value.LeftBorder(e.X, e.Y))
                    {
                        SelectedROICursorID = keyValuePair.Value.ID;
                        moveROILeftBorder = true;
                        break;
                    }
                    else if (EnableRoiResize && keyValuePair.Value.TopBorder(e.X, e.Y))
                    {
                        SelectedROICursorID = keyValuePair.Value.ID;
                        moveROITopBorder = true;
                        break;
                    }
                    else if (EnableRoiResize && keyValuePair.Value.RightBorder(e.X, e.Y))
                    {
                        SelectedROICursorID = keyValuePair.Value.ID;
                        moveROIRightBorder = true;
                        break;
                    }
                    else if (EnableRoiResize && keyValuePair.Value.BottomBorder(e.X, e.Y))
                    {
                        SelectedROICursorID = keyValuePair.Value.ID;
                        moveROIBottomBorder = true;
                        break;
                    }
                }
            }
            // The base call comes last, so MouseDown subscribers already see the updated selection
            // and drag flags.
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            mouseDown = false;

            // A click adds a one-cell TraceRoi at the pointer, or removes the ROI under the
            // pointer when multiple ROIs are allowed. With 4-pixel cells, a click at (10,7)
            // becomes sensor Left 3, Top 2, Width 1, Height 1.
            if (SelectionMode == enSelectionMode.SingleSensors)
            {
                moveROI = false;
                if (EnableMultibleRois)
                {
                    Boolean hitTest = false;
                    int hitRoiID = -1;

                    foreach (KeyValuePair<int, RoiCursor> keyValuePair in roiCursors)
                    {
                        if (keyValuePair.Value.ContainesWithBorder(e.X, e.Y))
                        {
                            hitTest = true;
                            hitRoiID = keyValuePair.Value.ID;
                            break;
                        }
                    }
                    if (hitTest)
                        Settings.RemoveRoi(hitRoiID);
                    else
                        Settings.AddRoi(SettingsRoi.enRoiType.TraceRoi, Pixel2Sensor(new Roi(e.X, e.Y, sensorSize.Width, sensorSize.Height)));
                }
                else
                {
                    // With single-ROI mode, every existing ROI is removed before the new one is
                    // added.
                    Settings.RemoveRois(true);
                    Settings.AddRoi(SettingsRoi.enRoiType.TraceRoi, Pixel2Sensor(new Roi(e.X, e.Y, sensorSize.Width, sensorSize.Height)));
                }
            }
            else if (selectionMode == enSelectionMode.MultipleSensors)
            {
                // Only a press followed by movement adds an ROI; GetSensorRegion uses the last
                // accepted band extent.
                if (roiMouseMoved)
                {
                    if (!EnableMultibleRois)
                        Settings.RemoveRois(true);

                    Settings.AddRoi(SettingsRoi.enRoiType.TraceRoi, GetSensorRegion());

                    // Without auto selection, each band adds one ROI and the control returns to
                    // mode Off.
                    if (!EnableAutoRoiSelection)
                        SelectionMode = enSelectionMode.Off;
                }
                drawRubberBand = false;
            }
            else if (selectionMode == enSelectionMode.SensorArray)
            {
                if (roiMouseMoved)
                {
                    if (!EnableMultibleRois)
                        Settings.RemoveRois(true);

                    Settings.AddRoi(SettingsRoi.enRoiType.SensorSelectionRoi, GetSensorRegion());

                    if (!EnableAutoRoiSelection)
                        SelectionMode = enSelectionMode.Off;
                }
                drawRubberBand = false;
            }
            else
            {
                // Mode Off writes the dragged cursor's sensor region back to Settings once, at
                // release, instead of on every move, then reports a move or a resize.
                if (roiCursorChanged)
                {
                    if (moveROI)
                    {
                        Roi sensorRegion = Pixel2Sensor(roiCursors[SelectedROICursorID].PixelRegion);
                        Settings.GetRoi(SelectedROICursorID).SensorRegion = sensorRegion;
                        if (EvtROICursorPos != null)
                            EvtROICursorPos(new RoiCursorEventArgs(SelectedROICursorID, sensorRegion));
                    }
                    else if (moveROILeftBorder || moveROITopBorder || moveROIRightBorder || moveROIBottomBorder)
                    {
                        Roi sensorRegion = Pixel2Sensor(roiCursors[SelectedROICursorID].PixelRegion);
                        Settings.GetRoi(SelectedROICursorID).SensorRegion = sensorRegion;

                        if (EvtROICursorSize != null)
                            EvtROICursorSize(new RoiCursorEventArgs(SelectedROICursorID, sensorRegion));
                    }

                    roiCursorChanged = false;
                }
                // All drag flags are cleared even when nothing changed, so the next press starts
                // clean.
                moveROI = false;
                moveROILeftBorder = false;
                moveROITopBorder = false;
                moveROIRightBorder = false;
                moveROIBottomBorder = false;
            }
            base.OnMouseUp(e);
            // Reset after the base call, so MouseUp subscribers still see whether the band moved.
            roiMouseMoved = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Rounds the pointer up to the far edge of the cell it is in. With 4-pixel cells, x =
            // 10 gives 12, and x = 8, which lies in the cell 8 to 11, also gives 12. The band end
            // therefore always includes the pointer's cell.
            int x = e.X + (sensorSize.Width - e.X % sensorSize.Width);
            int y = e.Y + (sensorSize.Height - e.Y % sensorSize.Height);

            if (selectionMode == enSelectionMode.MultipleSensors)
            {
                if (mouseDown)
                {
                    drawRubberBand = true;
                    roiMouseMoved = true;


                    Roi band = GetSensorRegion(new Point(x, y));
                    // The band grows only while its sensor count stays within the default cursor's
                    // MaxSensorsPerRoi; otherwise it keeps its last allowed extent.
                    if (Settings.DefaultRoiCursor.MaxSensorsPerRoi >= band.Width * band.Height)
                    {
                        rubberBandCurrent.X = x;
                        rubberBandCurrent.Y = y;
                        // Clamps the band end to the panel, since the pointer is still tracked
                        // outside it while the button is held.
                        if (rubberBandCurrent.X < 0)
                            rubberBandCurrent.X = 0;
                        if (rubberBandCurrent.X > Width)
                            rubberBandCurrent.X = Width;
                        if (rubberBandCurrent.Y < 0)
                            rubberBandCurrent.Y = 0;
                        if (rubberBandCurrent.Y > Height)
                            rubberBandCurrent.Y = Height;

                        // Refresh repaints synchronously so the band follows the pointer without
                        // lag.
                        Refresh();
                    }

                }
            }
            else if (selectionMode == enSelectionMode.SensorArray)
            {
                if (mouseDown)
                {
                    drawRubberBand = true;
                    roiMouseMoved = true;
                    
                    rubberBandCurrent.X = x;
                    rubberBandCurrent.Y = y;
                    if (rubberBandCurrent.X < 0)
                        rubberBandCurrent.X = 0;
                    if (rubberBandCurrent.X > Width)
                        rubberBandCurrent.X = Width;
                    if (rubberBandCurrent.Y < 0)
                        rubberBandCurrent.Y = 0;
                    if (rubberBandCurrent.Y > Height)
                        rubberBandCurrent.Y = Height;

                    Refresh();
                }
            }
            else if (selectionMode == enSelectionMode.SingleSensors)
            {
                // Reports the hovered sensor while exploring; the pointer is clamped into the
                // panel first because captured mouse moves can lie outside it.
                if(EvtExploreMousePosition != null)
                {
                    int xMouse = e.X;
                    int yMouse = e.Y;
                    if (xMouse < 0)
                        xMouse = 0;
                    if (xMouse > Width)
                        xMouse = Width-1;
                    if (yMouse < 0)
                        yMouse = 0;
                    if (yMouse > Height)
                        yMouse = Height-1;

                    EvtExploreMousePosition(new MousePositionEventArgs(GetElementID(new Point(xMouse, yMouse))));
                }
            }
            else if (moveROI)
            {
                // The cursor drag and edge drag branches are reached only in mode Off, because
                // every other mode is tested earlier.
                roiCursorChanged = true;

                PositionRoiCursor(SelectedROICursorID, new Point(e.X, e.Y));
                
                if(EvtROICursorMove != null)
                {
                    Roi sensorRegion = Pixel2Sensor(roiCursors[SelectedROICursorID].PixelRegion);
                    EvtROICursorMove.Invoke(new RoiCursorEventArgs(SelectedROICursorID, sensorRegion));
                }
            }
            else if (moveROILeftBorder)
            {
                roiCursorChanged = true;

                ResizeRoiCursor(SelectedROICursorID, enBorder.Left, new Point(e.X, e.Y));
            }
            else if (moveROITopBorder)
            {
                roiCursorChanged = true;

                ResizeRoiCursor(SelectedROICursorID, enBorder.Top, new Point(e.X, e.Y));
            }
            else if (moveROIRightBorder)
            {
                roiCursorChanged = true;

                ResizeRoiCursor(SelectedROICursorID, enBorder.Right, new Point(e.X, e.Y));
            }
            else if (moveROIBottomBorder)
            {
                roiCursorChanged = true;

                ResizeRoiCursor(SelectedROICursorID, enBorder.Bottom, new Point(e.X, e.Y));
            }
            else
            {
                // With no drag in progress, the pointer shape shows what a press would do. Each
                // matching cursor overwrites the shape, so the last match in dictionary order
                // decides, whereas OnMouseDown takes the first.
                Cursor = Cursors.Default;

                foreach (KeyValuePair<int, RoiCursor> keyValuePair in roiCursors)
                {
                    if (keyValuePair.Value.Containes(e.X, e.Y))
                        Cursor = Cursors.Hand;
                    else if (EnableRoiResize && keyValuePair.Value.LeftBorder(e.X, e.Y))
                        Cursor = Cursors.SizeWE;
                    else if (EnableRoiResize && keyValuePair.Value.RightBorder(e.X, e.Y))
                        Cursor = Cursors.SizeWE;
                    else if (EnableRoiResize && keyValuePair.Value.TopBorder(e.X, e.Y))
                        Cursor = Cursors.SizeNS;
                    else if (EnableRoiResize && keyValuePair.Value.BottomBorder(e.X, e.Y))
                        Cursor = Cursors.SizeNS;
                }
            }

            // Raised after the mode-specific handling in every mode, using the same clamping as
            // the explore event.
            if (EvtMousePosition != null)
            {
                if (EvtMousePosition != null)
                {
                    int xMouse = e.X;
                    int yMouse = e.Y;
                    if (xMouse < 0)
                        xMouse = 0;
                    if (xMouse > Width)
                        xMouse = Width - 1;
                    if (yMouse < 0)
                        yMouse = 0;
                    if (yMouse > Height)
                        yMouse = Height - 1;

                    EvtMousePosition(new MousePositionEventArgs(GetElementID(new Point(xMouse, yMouse))));
                }
            }

        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            // (0,0) is never produced by GetElementID for points inside the panel, since its
            // results start at 1.
            if(EvtMousePosition != null)
                EvtMousePosition(new MousePositionEventArgs(new Point(0, 0)));
        }

        /// <summary>
        /// Sensor coordinates are 1-based, so one cell is subtracted. With 4-pixel cells, sensor
        /// Left 3 maps to pixel 8. The chip region's Left and Top do not enter the mapping, so
        /// sensor 1 is always the panel's top-left cell.
        /// </summary>
        private Roi Sensor2Pixel(Roi region)
        {
            Roi pixelRegion = new Roi();
            pixelRegion.Left = ((region.Left * sensorSize.Width) - sensorSize.Width);
            pixelRegion.Top = ((region.Top * sensorSize.Height) - sensorSize.Height);
            pixelRegion.Width = (region.Width * sensorSize.Width);
            pixelRegion.Height = (region.Height * sensorSize.Height);
            return pixelRegion;
        }

        /// <summary>
        /// Inverse of Sensor2Pixel: pixel 8 with 4-pixel cells maps back to sensor 3. Pixels inside
        /// a cell truncate to that cell, and a width below one cell becomes 0.
        /// </summary>
        private Roi Pixel2Sensor(Roi pixelRegion)
        {
            Roi region = new Roi();
            region.Left = ((pixelRegion.Left / sensorSize.Width) + 1);
            region.Top = ((pixelRegion.Top / sensorSize.Height) + 1);
            region.Width = (pixelRegion.Width / sensorSize.Width);
            region.Height = (pixelRegion.Height / sensorSize.Height);
            return region;
        }

        /// <summary>
        /// Converts a pixel to its 1-based sensor column and row; with 4-pixel cells, (10,7) gives
        /// (3,2).
        /// </summary>
        private Point GetElementID(Point pixel)
        {
            Point id = new Point();
            id.X = ((pixel.X / sensorSize.Width) + 1);
            id.Y = ((pixel.Y / sensorSize.Height) + 1);
            return id;
        }

        /// <summary>
        /// Uses the band end stored by OnMouseMove.
        /// </summary>
        private Roi GetSensorRegion()
        {
            return GetSensorRegion(rubberBandCurrent);
        }

        /// <summary>
        /// The rectangle from the pressed sensor (the origin, its cell's start) to the pointer's
        /// sensor (current, its cell's far edge), both included whichever way the band is dragged.
        /// The result is in 1-based sensor coordinates.
        /// </summary>
        private Roi GetSensorRegion(Point current)
        {
            // With 4-pixel cells, origin (8,8) and current (20,16): x = 8, y = 8, w = 12, h = 8,
            // giving sensors Left 3, Top 3, Width 3, Height 2. Dragging left instead, to current
            // (4,16), gives x = 0 and w = 12, so the band still ends at the press cell's far edge.
            int x = Math.Min(rubberBandOrigin.X, Math.Max(0, current.X - sensorSize.Width));
            int y = Math.Min(rubberBandOrigin.Y, Math.Max(0, current.Y - sensorSize.Height));
            int w = Math.Max(rubberBandOrigin.X + sensorSize.Width, current.X) - x;
            int h = Math.Max(rubberBandOrigin.Y + sensorSize.Height, current.Y) - y;

            return Pixel2Sensor(new Roi(x, y, w, h));
        }

        /// <summary>
        /// Derives the cell size from the shorter side of the panel, so the square cells fit that
        /// side. A 400 by 300 panel with a region 65 high gives 300 / 65 = 4-pixel cells. The size
        /// never drops below 2 pixels, even if the grid then overflows.
        /// </summary>
        private void SizePlot()
        {
            if (Width > Height)
            {
                int sensorWidthHeight = Height / visibleChipRegion.Height;
                if (sensorWidthHeight < 2)
                    sensorWidthHeight = 2;
                sensorSize = new Size(sensorWidthHeight, sensorWidthHeight);
            }
            else
            {
                int sensorWidthHeight = Width / visibleChipRegion.Width;
                if (sensorWidthHeight < 2)
                    sensorWidthHeight = 2;
                sensorSize = new Size(sensorWidthHeight, sensorWidthHeight);
            }
            
            // The map must be rescaled whenever the cell size changes, or cells would no longer
            // line up with the cursors.
            BackgroundImage = AdjustMap(sensorActivityMap, sensorSize);

            foreach (KeyValuePair<int, RoiCursor> keyValuePair in roiCursors)
            {
                // Pixel regions are rebuilt from the sensor regions in Settings, so every cursor
                // ID must have a matching ROI there.
                keyValuePair.Value.PixelRegion = Sensor2Pixel(Settings.GetRoi(keyValuePair.Value.ID).SensorRegion);
                keyValuePair.Value.ParentSize = Size;
            }
        }

        /// <summary>
        /// Draws the band first and the cursors after it, so cursors stay on top; the background
        /// map is painted by the base Panel.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics g = e.Graphics;

            if (drawRubberBand)
            {
                // The band shows the region that the release adds.
                Roi band = Sensor2Pixel(GetSensorRegion());
                Rectangle rubberBandRectangle = new Rectangle(band.Left, band.Top, band.Width, band.Height);

                // MultipleSensors draws a solid black outline with a translucent green fill;
                // SensorArray draws a dashed blue outline with a fainter blue fill.
                if (selectionMode == enSelectionMode.MultipleSensors)
                {
                    Pen blackPen = new Pen(Color.Black, 2.0f);
                    g.DrawRectangle(blackPen, rubberBandRectangle);
                    g.FillRectangle(new SolidBrush(Color.FromArgb(100, Color.LightGreen)), rubberBandRectangle);    
                    blackPen.Dispose();
                }
                else if(selectionMode == enSelectionMode.SensorArray)
                {
                    Pen bluePen = new Pen(Color.Blue, 2.0f);
                    bluePen.DashStyle = DashStyle.Dash;
                    g.DrawRectangle(bluePen, rubberBandRectangle);
                    g.FillRectangle(new SolidBrush(Color.FromArgb(80, Color.LightBlue)), rubberBandRectangle);    
                    bluePen.Dispose();
                }
            }

            foreach (KeyValuePair<int, RoiCursor> keyValuePair in roiCursors)       
                keyValuePair.Value.Paint(g);            
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            // Keeps the cell size, map scale and cursor pixel regions in step with the new panel
            // size.
            SizePlot();
        }


        #endregion
    }
}
