/*
 * Chart control that shares an optional mutex with data-changing code. Mouse move and mouse down
 * handling run only while the mutex is held, so the base handling can't overlap series edits that
 * hold the same mutex. Paint exceptions are written to the console instead of propagating, and the
 * mutex is then released.
 */
using Steema.TeeChart;
using System;
using System.Threading;
using System.Windows.Forms;

namespace Branelor.TChart.FastLine
{
    public class TChartWithMutex : Steema.TeeChart.TChart
    {
        public Mutex PaintRemoveMutex { get; set; }

        protected override void OnPaint(PaintEventArgs pe)
        {
            try
            {
                base.OnPaint(pe);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: " + e.Message);
                if (PaintRemoveMutex != null)
                    PaintRemoveMutex.ReleaseMutex();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // With no mutex set, mouse handling runs without any lock.
            if (PaintRemoveMutex != null)
                PaintRemoveMutex.WaitOne();
            base.OnMouseMove(e);
            if (PaintRemoveMutex != null)
                PaintRemoveMutex.ReleaseMutex();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (PaintRemoveMutex != null)
                PaintRemoveMutex.WaitOne();
            base.OnMouseDown(e);
            if (PaintRemoveMutex != null)
                PaintRemoveMutex.ReleaseMutex();
        }
    }
}
