using System;
using System.Windows.Forms;
using System.Drawing;

namespace Branelor.MeaTrace
{
	/// <summary>
	/// ToolStrip panel with grid.
	/// </summary>
	public class PanelGrid : PanelToolStrip
	{
		/// <summary>
		/// Grid of BRANELOR electrodes.
		/// </summary>
		public Grid Grid { get; private set; }

		/// <summary>
		/// Number of grid columns
		/// </summary>
		protected int gridColumns = 0;
		/// <summary>
		/// Number of grid rows
		/// </summary>
		protected int gridRows = 0;
		/// <summary>
		/// Width of a single grid element relative to the panel width.
		/// </summary>
		protected int gridWidth = 0;
		/// <summary>
		/// Height of a single grid element relative to the panel height.
		/// </summary>
		protected int gridHeight = 0;


		Pen borderPen = null;

		/// <summary>
		/// When true, OnSizeChanged fits the grid into the largest centred square that fits in the
		/// panel.
		/// </summary>
		bool forceSquareGrid = false;
		/// <summary>
		/// Forces the grid to appear as a square (height=width), otherwise the grid will strech to the panel size.
		/// </summary>
		public bool ForceSquareGrid { get { return this.forceSquareGrid; } set { this.forceSquareGrid = value; Grid.Dock = value ? DockStyle.None : DockStyle.Fill; } }

		/// <summary>
		/// Class constructor.
		/// </summary>
		public PanelGrid()
			: base()
		{
			Initialize();
			Grid = new Grid();
			Grid.Dock = DockStyle.Fill;
			Controls.Add(Grid);
		}

		void Initialize()
		{
			DoubleBuffered = true;
			BackColor = System.Drawing.SystemColors.Control;
			PaddingControls = new Padding(0, 0, 0, 0);
		}

		/// <summary>
		/// Defines the size of a single grid element shown on the panel.
		/// </summary>
		/// <param name="columns">Number of grid columns.</param>
		/// <param name="rows">Number of grid rows.</param>
		/// <param name="gridWidth">Width of a single grid element relative to the panel width.</param>
		/// <param name="gridHeight">Height of a single grid element relative to the panel height.</param>
		public void SetGridLayout(int columns, int rows, int gridWidth, int gridHeight)
		{
			Grid.Clear();
			this.gridColumns = columns;
			this.gridRows = rows;
			this.gridWidth = gridWidth;
			this.gridHeight = gridHeight;
		}

		/// <summary>
		/// Defines the size of a single grid element shown on the panel.
		/// </summary>
		/// <param name="columns">Number of grid columns.</param>
		/// <param name="rows">Number of grid rows.</param>
		/// <param name="gridWidth">Width of a single grid element relative to the panel width.</param>
		/// <param name="gridHeight">Height of a single grid element relative to the panel height.</param>
		/// <param name="keepPlots">Keep existing plots.</param>
		internal void SetGridLayout(int columns, int rows, int gridWidth, int gridHeight, bool keepPlots)
		{
			// Keeping the plots still changes the layout numbers, so the caller must reposition
			// the existing plots.
			if(!keepPlots)
				Grid.Clear();
			this.gridColumns = columns;
			this.gridRows = rows;
			this.gridWidth = gridWidth;
			this.gridHeight = gridHeight;
		}

		/// <summary>
		/// Sets the size and position of a plot to the correct grid position based on the electrode id.
		/// </summary>
		/// <param name="p"></param>
		public void SetRelativePlotPosition(Plots p, int electrodeX, int electrodeY)
		{
			// Before a layout is set, plots keep their current position.
			if (gridColumns == 0 || gridRows == 0)
				return;
			p.RelativeWidth = 1.0 / (double)gridColumns;
			p.RelativeHeight = 1.0 / (double)gridRows;
			p.RelativeLeft = 0;
			if (gridWidth != 0)
				p.RelativeLeft = (double)electrodeX / (double)gridWidth - (double)electrodeX / (double)gridWidth * p.RelativeWidth;
			p.RelativeTop = 0;
			if (gridHeight != 0)
				p.RelativeTop = (double)electrodeY / (double)gridHeight - (double)electrodeY / (double)gridHeight * p.RelativeHeight;
		}

		/// <summary>
		/// Specify the border line of the grid.
		/// </summary>
		/// <param name="visible"></param>
		/// <param name="color"></param>
		/// <param name="width"></param>
		public void SetBorderLine(bool visible, Color color, int width)
		{
			// Replacing the pen does not repaint; the new border shows at the next paint.
			if (visible)
				borderPen = new Pen(color, width);
			else
				borderPen = null;
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			SuspendLayout();
			Grid.SuspendLayout();
			if (forceSquareGrid)
			{
				int side = 0; int x = 0; int y = 0;
				if (Width < Height)
				{
					side = Width;
					// Centres the square on the longer side; e.g. a 300x200 panel gives a 200
					// square at x=50.
					y = (Height - side) / 2;
				}
				else
				{
					side = Height;
					x = (Width - side) / 2;
				}
				Grid.Location = new Point(x+PaddingControls.Left, y+PaddingControls.Top);
				Grid.Size = new Size(side-PaddingControls.Left-PaddingControls.Right, side-PaddingControls.Top-PaddingControls.Bottom);
			}
			else
			{
				Grid.Location = new Point(PaddingControls.Left, PaddingControls.Top);
				Grid.Size = new Size(this.Width-PaddingControls.Left-PaddingControls.Right, this.Height-PaddingControls.Top-PaddingControls.Bottom);
			}
			ResumeLayout();
			Grid.ResumeLayout();
			Invalidate(true);
		}


		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (borderPen != null)
				e.Graphics.DrawRectangle(borderPen, 0, 0, Width - 1, Height - 1);
		}
	}
}
