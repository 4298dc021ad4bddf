namespace Branelor.TChart.FastLine
{
    partial class FastLine
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonYZoomIn = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonYZoomOut = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonYFit = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabelXSpan = new System.Windows.Forms.ToolStripLabel();
            this.toolStripNumericUpDownXSpan = new Branelor.InstrumentBase.ToolStripNumericUpDown();
            this.toolStripLabelPre = new System.Windows.Forms.ToolStripLabel();
            this.toolStripNumericUpDownPre = new Branelor.InstrumentBase.ToolStripNumericUpDown();
            this.toolStripLabelPost = new System.Windows.Forms.ToolStripLabel();
            this.toolStripNumericUpDownPost = new Branelor.InstrumentBase.ToolStripNumericUpDown();
            this.tChart = new Branelor.TChart.FastLine.TChartWithMutex();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonYZoomIn,
            this.toolStripButtonYZoomOut,
            this.toolStripButtonYFit,
            this.toolStripSeparator,
            this.toolStripLabelXSpan,
            this.toolStripNumericUpDownXSpan,
            this.toolStripLabelPre,
            this.toolStripNumericUpDownPre,
            this.toolStripLabelPost,
            this.toolStripNumericUpDownPost});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(600, 25);
            this.toolStrip.TabIndex = 0;
            // 
            // toolStripButtonYZoomIn
            // 
            this.toolStripButtonYZoomIn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonYZoomIn.Name = "toolStripButtonYZoomIn";
            this.toolStripButtonYZoomIn.Text = "Y+";
            this.toolStripButtonYZoomIn.ToolTipText = "Zoom in (Y axis)";
            this.toolStripButtonYZoomIn.Click += new System.EventHandler(this.toolStripButtonYZoomIn_Click);
            // 
            // toolStripButtonYZoomOut
            // 
            this.toolStripButtonYZoomOut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonYZoomOut.Name = "toolStripButtonYZoomOut";
            this.toolStripButtonYZoomOut.Text = "Y-";
            this.toolStripButtonYZoomOut.ToolTipText = "Zoom out (Y axis)";
            this.toolStripButtonYZoomOut.Click += new System.EventHandler(this.toolStripButtonYZoomOut_Click);
            // 
            // toolStripButtonYFit
            // 
            this.toolStripButtonYFit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonYFit.Name = "toolStripButtonYFit";
            this.toolStripButtonYFit.Text = "Fit";
            this.toolStripButtonYFit.ToolTipText = "Fit the Y axis to the signals";
            this.toolStripButtonYFit.Click += new System.EventHandler(this.toolStripButtonYFit_Click);
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Name = "toolStripSeparator";
            // 
            // toolStripLabelXSpan
            // 
            this.toolStripLabelXSpan.Name = "toolStripLabelXSpan";
            this.toolStripLabelXSpan.Text = "X span";
            // 
            // toolStripNumericUpDownXSpan
            // 
            this.toolStripNumericUpDownXSpan.DecimalPlaces = 3;
            this.toolStripNumericUpDownXSpan.Minimum = 0.001m;
            this.toolStripNumericUpDownXSpan.Maximum = 3600m;
            this.toolStripNumericUpDownXSpan.Name = "toolStripNumericUpDownXSpan";
            this.toolStripNumericUpDownXSpan.NumericUpDownControl.MinimumSize = new System.Drawing.Size(80, 0);
            this.toolStripNumericUpDownXSpan.ValueChanged += new System.EventHandler(this.toolStripNumericUpDownXSpan_ValueChanged);
            // 
            // toolStripLabelPre
            // 
            this.toolStripLabelPre.Name = "toolStripLabelPre";
            this.toolStripLabelPre.Text = "Pre";
            // 
            // toolStripNumericUpDownPre
            // 
            this.toolStripNumericUpDownPre.DecimalPlaces = 3;
            this.toolStripNumericUpDownPre.Maximum = 3600m;
            this.toolStripNumericUpDownPre.Name = "toolStripNumericUpDownPre";
            this.toolStripNumericUpDownPre.NumericUpDownControl.MinimumSize = new System.Drawing.Size(80, 0);
            this.toolStripNumericUpDownPre.Value = 1m;
            this.toolStripNumericUpDownPre.ValueChanged += new System.EventHandler(this.toolStripNumericUpDownPrePost_ValueChanged);
            // 
            // toolStripLabelPost
            // 
            this.toolStripLabelPost.Name = "toolStripLabelPost";
            this.toolStripLabelPost.Text = "Post";
            // 
            // toolStripNumericUpDownPost
            // 
            this.toolStripNumericUpDownPost.DecimalPlaces = 3;
            this.toolStripNumericUpDownPost.Maximum = 3600m;
            this.toolStripNumericUpDownPost.Name = "toolStripNumericUpDownPost";
            this.toolStripNumericUpDownPost.NumericUpDownControl.MinimumSize = new System.Drawing.Size(80, 0);
            this.toolStripNumericUpDownPost.Value = 4m;
            this.toolStripNumericUpDownPost.ValueChanged += new System.EventHandler(this.toolStripNumericUpDownPrePost_ValueChanged);
            // 
            // tChart
            // 
            this.tChart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tChart.Location = new System.Drawing.Point(0, 25);
            this.tChart.Name = "tChart";
            this.tChart.Size = new System.Drawing.Size(600, 375);
            this.tChart.TabIndex = 1;
            // 
            // FastLine
            // 
            this.Controls.Add(this.tChart);
            this.Controls.Add(this.toolStrip);
            this.Name = "FastLine";
            this.Size = new System.Drawing.Size(600, 400);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip;
        internal System.Windows.Forms.ToolStripButton toolStripButtonYZoomIn;
        internal System.Windows.Forms.ToolStripButton toolStripButtonYZoomOut;
        private System.Windows.Forms.ToolStripButton toolStripButtonYFit;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator;
        private System.Windows.Forms.ToolStripLabel toolStripLabelXSpan;
        internal Branelor.InstrumentBase.ToolStripNumericUpDown toolStripNumericUpDownXSpan;
        private System.Windows.Forms.ToolStripLabel toolStripLabelPre;
        internal Branelor.InstrumentBase.ToolStripNumericUpDown toolStripNumericUpDownPre;
        private System.Windows.Forms.ToolStripLabel toolStripLabelPost;
        internal Branelor.InstrumentBase.ToolStripNumericUpDown toolStripNumericUpDownPost;
        /// <summary>
        /// The chart; callers may add tools (for example ColorLine on the left axis) to it.
        /// </summary>
        public TChartWithMutex tChart;
    }
}
