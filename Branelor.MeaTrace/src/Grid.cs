/*
 * A WinForms panel that keeps one Plots entry per integer id and hosts each entry's ContinuousPlot
 * and OverlayPlot as child controls. It keeps the dictionary and the Controls collection in step:
 * storing an entry under an existing id removes the old pair of controls before adding the new
 * pair. Most public methods check InvokeRequired and re-run themselves synchronously on the UI
 * thread, so worker threads can call them. Resizing the panel calls SizePlots, which stretches
 * every entry to the panel minus PaddingControls. OnPaint draws an optional border that
 * SetBorderLine configures.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

namespace Branelor.MeaTrace
{
    public class Grid : Panel, IEnumerable<KeyValuePair<int,Plots>>
    {
        /// <summary>
        /// Only SizePlots reads this value, so setting it moves nothing until the next SizePlots
        /// call or resize.
        /// </summary>
        public Padding PaddingControls {get { return this.paddingControls; } set { this.paddingControls = value; }}

        public delegate void DelegateSizePlots();

        private Dictionary<int, Plots> plots;
        private Padding paddingControls;
        /// <summary>
        /// Null means no border; OnPaint skips drawing in that case.
        /// </summary>
        private Pen borderPen;

        public Grid()
        {
            this.plots = new Dictionary<int, Plots>();
            this.Initialize();
        }

        private void Initialize()
        {
            this.DoubleBuffered = true;
            this.paddingControls = new Padding(0, 0, 0, 0);
            BackgroundImageLayout = ImageLayout.Stretch;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<KeyValuePair<int, Plots>> GetEnumerator()
        {
            return this.plots.GetEnumerator();
        }

        /// <summary>
        /// Reading an unknown id returns null. The setter does not marshal to the UI thread, so it
        /// must be called there, and value must not be null.
        /// </summary>
        public Plots this[int id]
        {
            get
            {
                if (this.plots.ContainsKey(id))
                {
                    return this.plots[id];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (this.plots.ContainsKey(id))
                {
                    this.Controls.Remove(this.plots[id].ContinuousPlot);
                    this.Controls.Remove(this.plots[id].OverlayPlot);
                }
                this.plots[id] = value;
                this.Controls.Add(value.ContinuousPlot);
                this.Controls.Add(value.OverlayPlot);
            }
        }

        private delegate bool DelegateAdd(int id, Plots plots);
        /// <summary>
        /// The result is false on both paths; the marshaled call's return value is discarded.
        /// </summary>
        public bool Add(int id, Plots chPlots)
        { 
            if (InvokeRequired)
            {
                // Invoke blocks the calling thread until the UI thread has finished the nested
                // Add.
                Invoke(new DelegateAdd(Add), id, chPlots);
            }
            else
            {
                if (this.plots.ContainsKey(id))
                {
                    this.Controls.Remove(this.plots[id].ContinuousPlot);
                    this.Controls.Remove(this.plots[id].OverlayPlot);
                }
                this.plots[id] = chPlots;
                this.Controls.Add(chPlots.ContinuousPlot);
                this.Controls.Add(chPlots.OverlayPlot);
            }
            return false;
        }

        private delegate void DelegateSetDisplayMode(MeaTraceSettings.enDisplayMode mode);
        public void SetDisplayMode (MeaTraceSettings.enDisplayMode mode)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetDisplayMode(SetDisplayMode), mode);
                return;
            }
            foreach (Plots p in this.plots.Values)
            {
                p.DisplayMode = mode;
            }
        }

        private delegate Plots DelegateGet(int id);
        public Plots Get(int id)
        {
            if (InvokeRequired)
            {
                return Invoke(new DelegateGet(Get), id) as Plots;
            }
            else
            {
                if (this.plots.ContainsKey(id))
                {
                    return this.plots[id];
                }
                else
                {
                    return null;
                }
            }
        }

        private delegate bool DelegateRemove(int id);
        public bool Remove (int id)
        {
            if (InvokeRequired)
            {
                // Invoke returns object, so anything that is not a boxed bool is treated as false.
                object removed = Invoke(new DelegateRemove(Remove), id);
                return removed is bool && (bool)removed;
            }
            else if (this.plots.ContainsKey(id))
            {
                this.Controls.Remove(this.plots[id].ContinuousPlot);
                this.Controls.Remove(this.plots[id].OverlayPlot);
                return this.plots.Remove(id);
            }
            return false;
        }

        private delegate void DelegateClear();
        public void Clear()
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateClear(Clear));
                return;
            }
            // This removes every child control, including any that were not added through this
            // class.
            this.Controls.Clear();
            this.plots.Clear();
        }

        private delegate void DelegateSetBackgroundImage(Bitmap image);
        public void SetBackgroundImage(Bitmap image)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetBackgroundImage(SetBackgroundImage), image);
                return;
            }
            // Only plots already present get a transparent BackColor; plots added later keep
            // whatever BackColor they have.
            this.BackgroundImage = image;
            foreach (KeyValuePair<int, Plots> entry in this.plots)
            {
                entry.Value.BackColor = Color.Transparent;
            }
        }

        public delegate void DelegateSetBorderLine(bool visible, Color color, int width);
        public void SetBorderLine(bool visible, Color color, int width)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetBorderLine(SetBorderLine), visible, color, width);
                return;
            }
            if (visible == false)
            {
                this.borderPen = null;
            }
            else
            {
                // The panel is not invalidated here, so a changed border only shows on the next
                // repaint.
                this.borderPen = new Pen(color, width);
            }
        }

        public void SizePlots()
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSizePlots(SizePlots));
                return;
            }
            // Suspending layout lets all plots be repositioned before a single layout pass runs.
            this.SuspendLayout();
            foreach (KeyValuePair<int, Plots> p in this.plots)
            {
                // Every plot gets the same rectangle: for a 400x300 panel with padding left 10,
                // right 10, top 5 and bottom 5, that is (10, 5, 380, 290).
                p.Value.SetPosition(new Rectangle(paddingControls.Left, paddingControls.Top, this.Width - paddingControls.Left - paddingControls.Right, this.Height - paddingControls.Top - paddingControls.Bottom));
            }
            this.ResumeLayout();
        }

        public bool ContainsChannel(int id)
        {
            return this.plots.ContainsKey(id);
        }

        protected override void OnSizeChanged(System.EventArgs e)
        {
            base.OnSizeChanged(e);
            // The base call runs first so that Width and Height already hold the new size.
            SizePlots();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (this.borderPen != null)
            {
                // DrawRectangle covers width+1 by height+1 pixels, so subtracting 1 keeps the
                // right and bottom edges of a one-pixel border inside the panel.
                e.Graphics.DrawRectangle(this.borderPen, 0, 0, this.Width - 1, this.Height - 1);
            }
        }
    }
}
