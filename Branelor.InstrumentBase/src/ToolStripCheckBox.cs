using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;

namespace Branelor.InstrumentBase
{
    /// <summary>
    /// Lets the Visual Studio ToolStrip designer add this item, and opens it as code instead of a
    /// design surface.
    /// </summary>
    [DesignerCategory("code")]
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip)]
    public class ToolStripCheckBox : ToolStripControlHost
    {

        // Call the base constructor passing in a CheckBox instance.
        public ToolStripCheckBox() : base(CreateControlInstance()) { }

        // Expose the hosted control as a CheckBox
        public CheckBox CheckBoxControl
        {
            get
            {
                // Returns null if Control is not a CheckBox. The constructor always hosts one, so
                // in practice it never is.
                return Control as CheckBox;
            }
        }

        public bool Checked
        {
            get
            {
                return CheckBoxControl.Checked;
            }
            set
            {
                CheckBoxControl.Checked = value;
            }
        }

        public override string Text
        {
            get
            {
                return CheckBoxControl.Text;
            }
            set
            {
                // Overridden so the text shows on the check box rather than on the host item.
                CheckBoxControl.Text = value;
            }
        }

        // Call the control's constructor
        private static Control CreateControlInstance() { return new CheckBox(); }
        // Hook up control's events
        protected override void OnSubscribeControlEvents(Control c)
        {
            // Call the base so the base events are connected.
            base.OnSubscribeControlEvents(c);
            ((CheckBox)c).CheckedChanged += OnCheckedChanged;
        }

        // Remove control's events
        protected override void OnUnsubscribeControlEvents(Control c)
        {
            // Call the base method so the basic events are unsubscribed.
            base.OnUnsubscribeControlEvents(c);

            // Remove the CheckedChanged event handler.
            ((CheckBox)c).CheckedChanged -= OnCheckedChanged;
        }

        // Raise the CheckedChanged event when the 
        // check box changes.
        private void OnCheckedChanged(object sender, EventArgs e)
        {   
            // Re-raised with this item as the sender, so handlers receive the ToolStripCheckBox
            // rather than the inner CheckBox.
            if (this.CheckedChanged != null)
                this.CheckedChanged(this, e);
        }

        // Declare the CheckedChanged event.
        public event EventHandler CheckedChanged;
        
    }
}
