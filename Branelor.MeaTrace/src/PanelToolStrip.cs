using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
namespace Branelor.MeaTrace
{
	/// <summary>
	/// Panel with embed tools strips.
	/// </summary>
	public class PanelToolStrip : Panel
	{
		#region Private fields

		/// <summary>
		/// A toolstrip's index in this list is the handle returned by AddToolStrip and used by the
		/// other methods.
		/// </summary>
		protected List<ToolStrip> toolStrip = new List<ToolStrip>();
		protected List<int> centerToolStripItems = new List<int>();
		protected Size defaultComboboxSize = new Size(70, 21);

		protected Rectangle rectDisplay;

		private Padding paddingControls;

		protected const int marginLR = 0;
		protected const int defaultSeparation = 25;
		#endregion
		#region Public properties


		/// <summary>
		/// Returns the default combobox size.
		/// </summary>
		public Size DefaultComboboxSize
		{
			get { return defaultComboboxSize; }
		}

		/// <summary>
		/// Padding controls.
		/// </summary>
		public Padding PaddingControls
		{
			get { return paddingControls; }
			set
			{
				paddingControls = value;
				// Sets the whole display rectangle again through SizePanel, which also subtracts
				// the docked toolstrips.
				rectDisplay.Location = new Point(paddingControls.Left, paddingControls.Top);
				SizePanel();
			}
		}

		#endregion

		/// <summary>
		/// Class constructor.
		/// </summary>
		public PanelToolStrip()
			: base()
		{
			Dock = DockStyle.Fill;
			Initialize();
		}

		void Initialize()
		{
			rectDisplay.X = paddingControls.Left;
			rectDisplay.Y = paddingControls.Top;
			// At construction the full control size is used; SizePanel later subtracts padding and
			// toolstrips.
			rectDisplay.Width = Width;
			rectDisplay.Height = Height;
		}

		/// <summary>
		/// Adds a tool strip panel.
		/// </summary>
		/// <param name="dock"></param>
		/// <param name="centerItems"></param>
		/// <returns></returns>
		public int AddToolStrip(DockStyle dock, bool centerItems)
		{
			ToolStrip ts = new ToolStrip();
			ts.SuspendLayout();
			ts.Padding = new Padding(0, 2, 0, 2);
			ts.GripStyle = ToolStripGripStyle.Visible;
			ts.Dock = dock;
			ts.RenderMode = ToolStripRenderMode.System;
			// Names come from the current count, so they stay unique only while toolstrips are
			// never removed.
			ts.Name = "toolStrip" + toolStrip.Count.ToString();
			ts.Text = "toolStrip" + toolStrip.Count.ToString();
			ts.Size = new System.Drawing.Size(402, 34);
			ts.TabIndex = 0;
			ts.ResumeLayout();
			toolStrip.Add(ts);
			Controls.Add(ts);
			int index = toolStrip.Count - 1;
			if (centerItems)
				centerToolStripItems.Add(index);
			SizePanel();
			return index;
		}

		/// <summary>
		/// Adds a toostrip item. 
		/// </summary>
		/// <param name="index"></param>
		/// <param name="item"></param>
		public void AddToolStripItem(int index, ToolStripItem item)
		{
			AddToolStripItem(index, item, 0, 0);
		}

		/// <summary>
		/// Adds a toolstrip item with a defined margin.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="item"></param>
		/// <param name="marginLeft"></param>
		/// <param name="marginRight"></param>
		public void AddToolStripItem(int index, ToolStripItem item, int marginLeft, int marginRight)
		{
			// Negative indices are not caught here and make the list indexer throw
			// ArgumentOutOfRangeException instead.
			if(index>=toolStrip.Count)
				throw new ArgumentException("Toolstrip index is lager than existing ToolStrips");
			// For vertical strips the left and right margins are used as top and bottom.
			if (toolStrip[index].Dock == DockStyle.Bottom || toolStrip[index].Dock == DockStyle.Top)
				item.Margin = new Padding(marginLeft, 0, marginRight, 0);
			if (toolStrip[index].Dock == DockStyle.Left || toolStrip[index].Dock == DockStyle.Right)
				item.Margin = new Padding(0, marginLeft, 0, marginRight);
			toolStrip[index].Items.Add(item);
		}

		/// <summary>
		/// Adds a toolstrip item with a defined size.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="item"></param>
		/// <param name="size"></param>
		public void AddToolStripItem(int index, ToolStripItem item, Size size)
		{
			if (index >= toolStrip.Count)
				throw new ArgumentException("Toolstrip index is lager than existing ToolStrips");
			// This overload sets no margins; items in a centred strip still have the first item's
			// margin replaced by SizePanel.
			item.Margin = new Padding(0,0,0,0);
			item.Size = size;
			toolStrip[index].Items.Add(item);
		}

		/// <summary>
		/// Enables and disables the items of a toolstrip. 
		/// </summary>
		/// <param name="index"></param>
		/// <param name="enable"></param>
		public virtual void EnableToolStrip(int index, bool enable)
		{
			if (index >= toolStrip.Count)
				throw new ArgumentException("Toolstrip index is lager than existing ToolStrips");
			// Items is iterated as object and cast, so any entry that is not a ToolStripItem
			// throws.
			foreach (object item in toolStrip[index].Items)
				((ToolStripItem)item).Enabled = enable;
		}

		/// <summary>
		/// Enables and disables all toolstrip items.
		/// </summary>
		/// <param name="enable"></param>
		public virtual void EnableToolStrip(bool enable)
		{
			foreach (ToolStrip ts in toolStrip)
				foreach (object item in ts.Items)
					((ToolStripItem)item).Enabled = enable;
		}

		/// <summary>
		/// Shows or hides the toolstrip.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="visible"></param>
		public virtual void ToolStripVisible(int index, bool visible)
		{
			if (index >= toolStrip.Count)
				throw new ArgumentException("Toolstrip index is lager than existing ToolStrips");
			toolStrip[index].Visible = visible;
		}

		/// <summary>
		/// Shows or hides all toolstrips.
		/// </summary>
		/// <param name="visible"></param>
		public virtual void ToolStripVisible(bool visible)
		{
			foreach (ToolStrip ts in toolStrip)
				ts.Visible = visible;
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			SizePanel();
		}

		/// <summary>
		/// Shrinks rectDisplay by each visible or hidden docked strip, then re-centres items; it
		/// runs on each resize and each new strip.
		/// </summary>
		private void SizePanel()
		{
			rectDisplay.X = paddingControls.Left;
			rectDisplay.Y = paddingControls.Top;
			rectDisplay.Width = Width - paddingControls.Left-paddingControls.Right;
			rectDisplay.Height = Height - paddingControls.Top-paddingControls.Bottom;
			foreach (ToolStrip ts in toolStrip)
			{
				if (ts.Dock == DockStyle.Bottom)
					rectDisplay.Height -= ts.Height;
				else if (ts.Dock == DockStyle.Top)
				{
					rectDisplay.Y += ts.Height;
					rectDisplay.Height -= ts.Height;
				}
				else if (ts.Dock == DockStyle.Left)
				{
					rectDisplay.X += ts.Width;
					rectDisplay.Width -= ts.Width;
				}
				else if (ts.Dock == DockStyle.Right)
					rectDisplay.Width -= ts.Width;
			}
			foreach (int i in centerToolStripItems)
			{
				if (toolStrip[i].Items.Count > 0)
				{
					bool vertical = toolStrip[i].Dock == DockStyle.Left || toolStrip[i].Dock == DockStyle.Right;
					int width = 0;
					for (int c = 0; c < toolStrip[i].Items.Count; c++)
					{
						width += vertical ? toolStrip[i].Items[c].Height : toolStrip[i].Items[c].Width;
						width += vertical ? toolStrip[i].Items[c].Margin.Top : toolStrip[i].Items[c].Margin.Left;
						width += vertical ? toolStrip[i].Items[c].Margin.Bottom : toolStrip[i].Items[c].Margin.Right;
					}
					// Centres with a left margin on the first item; e.g. panel width 400 and items
					// 200 wide leave (400-200)/2 = 100. A row wider than the panel gives a
					// negative margin.
					int margin = ((vertical ? Height : Width) - (width - (vertical ? toolStrip[i].Items[0].Margin.Top : toolStrip[i].Items[0].Margin.Left))) / 2;
					if (toolStrip[i].Dock == DockStyle.Bottom || toolStrip[i].Dock == DockStyle.Top)
						toolStrip[i].Items[0].Margin = new Padding(margin, 0, toolStrip[i].Items[0].Margin.Right, 0);
					// For vertical strips the item heights and the panel Height give the top
					// margin.
					if (toolStrip[i].Dock == DockStyle.Left || toolStrip[i].Dock == DockStyle.Right)
						toolStrip[i].Items[0].Margin = new Padding(0, margin, 0, toolStrip[i].Items[0].Margin.Bottom);
				}
			}
		}
	}
}
