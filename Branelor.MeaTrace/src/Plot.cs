using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.MeaTrace
{
    /// <summary>
    /// Basic data display for one recording channel.
    /// </summary>
    public class Plot : Panel
    {
        /// <summary>
        /// Dateclass needed for event handling.
        /// </summary>
        public class MouseClickEventArgs : EventArgs
        {
            /// <summary> Channel ID</summary>
            private int chID;

            /// <summary> Channel ID.</summary>
            public int ChID
            {
                get { return chID; }
                set { chID = value; }
            }

            /// <summary>Constructor</summary>
            public MouseClickEventArgs(int chID)
            {
                this.chID = chID;
            }
        }

        /// <summary> Delegate definition for mouse click events.</summary>
        public delegate void MouseClickEventHandler(object sender, MouseClickEventArgs e);

        /// <summary> Event for mouse click.</summary>
        public event MouseClickEventHandler EvtMouseClick;

        public Padding PaddingControls { get; set; }

        /// <summary> ID of data stream. This corresponds either to recording channel number
        /// or to Sidechannel number.</summary>
        public int ID { get; private set; }

        /// <summary>Relative Top coordinate of data display within the containing panel.</summary>
        public double RelativeTop { get; set; }
        /// <summary>Relative Left coordinate of data display within the containing panel.</summary>
        public double RelativeLeft { get; set; }
        /// <summary>Relative with of data display within the containing panel.</summary>
        public double RelativeWidth { get; set; }
        /// <summary>Relative height of data display within the containing panel.</summary>
        public double RelativeHeight { get; set; }

        /// <summary>Font used for Label and LabelAdd.</summary>
        private readonly Font labelFont = new Font("Arial", 8.0f);
        /// <summary>Label displaying channel name and unit.</summary>
        public string Label { get; set; }
        /// <summary>Additional label in the left lower corner - used e.g. for displaying average.</summary>
        public string LabelAddOn { get; set; }
        /// <summary>Brush used for Label.</summary>
        public Brush LabelBrush { get; set; }

        /// <summary> Label format.</summary>

        private readonly StringFormat labelFormat = new StringFormat();
        /// <summary> Label rectangle.</summary>
        private Rectangle labelRect = new Rectangle(0, 0, 0, 0);
        /// <summary> Property to iindicate label alignment.</summary>
        private bool labelCentered;

        /// <summary> Property to iindicate label alignment.</summary>
        
        public bool LabelCentered
        {
            get
            {
                return labelCentered;
            }
            set
            {
                labelCentered = value;
                if (labelCentered)
                {
                    // Near/Near puts the text in the top left corner of labelRect, Center/Center
                    // puts it in the middle of the whole plot, because labelRect always matches
                    // the control size.
                    labelFormat.Alignment = StringAlignment.Center;
                    labelFormat.LineAlignment = StringAlignment.Center;
                }
                else
                {
                    labelFormat.Alignment = StringAlignment.Near;
                    labelFormat.LineAlignment = StringAlignment.Near;
                }
            }
        }

        /// <summary>Excluded flag.</summary>
        private bool excluded;
        /// <summary>Siplay as with marked background color.</summary>
        public bool Excluded
        {
            get
            {
                return excluded;
            }
            set
            {
                // The flag and the color change together, so setting Excluded = false also
                // overwrites a selection color that Selected had applied.
                excluded = value;
                if (excluded)
                {
                    BackColor = ExcludColor;
                }
                else
                {
                    BackColor = DefaultColor;
                }
            }
        }

        /// <summary>Selected flag.</summary>
        private bool selected;
        /// <summary>Display as with marked background color.</summary>
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                // Setting Selected = false returns to DefaultColor even when Excluded is still
                // true.
                selected = value;
                if (selected)
                {
                    BackColor = SelectColor;
                }
                else
                {
                    BackColor = DefaultColor;
                }
            }
        }
        /// <summary>Background color for deselcted display.</summary>
        public Color DefaultColor { get; set; }
        /// <summary>Background color for selected display.</summary>
        public Color SelectColor { get; set; }
        /// <summary>Background color for exclude mode display.</summary>
        public Color ExcludColor { get; set; }
        /// <summary> Pen for border rendering.</summary>
        private Pen borderPen;

        /// <summary>Standard constructor/</summary>
        public Plot(int id)
        {
            // Label and LabelAddOn start as empty strings because OnPaint reads their Length
            // without a null check.
            ID = id;
            Label = "";
            LabelAddOn = "";
            // Initialize must run before Selected and Excluded are set, because it sets up the
            // label format and brush that painting relies on.
            Initialize();
            // Both setters copy DefaultColor into BackColor; if no DefaultColor has been assigned
            // yet, that is the default Color value.
            Selected = false;
            Excluded = false;
        }

        private void Initialize()
        {
            DoubleBuffered = true;
            LabelCentered = false;
            LabelBrush = Brushes.Black;
        }

        /// <summary>
        /// Mouse click event handler
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            // The event carries only the channel ID, so listeners can tell which channel was
            // clicked without casting the sender.
            EvtMouseClick?.Invoke(this, new MouseClickEventArgs(ID));
            base.OnMouseClick(e);
        }

        public override string ToString()
        {
            return "Basic Data Entry Form";
        }

        public delegate void DelegateSetBorderLine(bool visible, Color color, int width);

        public void SetBorderLine(bool visible, Color color, int width)
        {
            if (InvokeRequired)
            {
                // A call from another thread is queued to the UI thread and returns at once,
                // without waiting for the pen to be replaced.
                BeginInvoke(new DelegateSetBorderLine(SetBorderLine), new object[] { visible, color, width });
            }
            else
            {
                if (visible)
                {
                    // A new Pen is created on every visible call, and the previous pen is dropped
                    // without Dispose.
                    borderPen = new Pen(color, width);
                }
                else
                {
                    borderPen = null;
                }
            }
            // This is reached on both branches, so Invalidate also runs on the calling thread
            // before the queued update has been applied.
            Invalidate();
        }

        /// <summary> Delegate definition for thread independent access to SetPosition.</summary>
        public delegate void DelegateSetPosition(Rectangle parentRect);

        /// <summary> Threadsave SetPosition method.</summary>
        public void SetPosition(Rectangle parentRect)
        {
            if (InvokeRequired)
            {
                // Like SetBorderLine, this returns before the position has been applied when it is
                // called from another thread.
                BeginInvoke(new DelegateSetPosition(SetPosition), new object[] { parentRect });
            }
            else
            {
                // The relative values are fractions of the parent rectangle, truncated to whole
                // pixels. For example, a width of 800 with RelativeWidth 0.25 gives 200, and Left
                // = parent.Left + 800 × RelativeLeft.
                Width = (int)(parentRect.Width * RelativeWidth);
                Height = (int)(parentRect.Height * RelativeHeight);
                Left = (int)(parentRect.Left + parentRect.Width*RelativeLeft);
                Top = (int)(parentRect.Top + parentRect.Height * RelativeTop);
                // Only the size of the label rectangle is updated; its origin stays at 0,0 because
                // the text is drawn in client coordinates.
                labelRect.Width = Width;
                labelRect.Height = Height;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // The text is skipped only when both strings are empty; if only one is set, the drawn
            // text still contains the joining space.
            if (Label.Length + LabelAddOn.Length != 0)
            {
                g.DrawString(Label + " " + LabelAddOn, labelFont, LabelBrush, labelRect, labelFormat);
            }
            if (borderPen != null)
            {
                // The rectangle ends at Width - 1 and Height - 1 so that a 1 pixel pen stays
                // inside the client area.
                g.DrawRectangle(borderPen, 0, 0, Width - 1, Height - 1);
            }
        }
    }
}
