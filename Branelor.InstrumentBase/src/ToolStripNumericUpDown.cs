using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Branelor.InstrumentBase
{
    // Use defaults for ToolStripControlHost
    [System.ComponentModel.DesignerCategory("code")]
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip)]
    public class ToolStripNumericUpDown : ToolStripControlHost
    {
        // Call the base constructor passing in a NumericUpDown instance.
        public ToolStripNumericUpDown() : base(new NumericUpDown()) { }

        // Expose the NumericUpDown property as a NumericUpDown
        public NumericUpDown NumericUpDownControl
        {
            get
            {
                // The constructor passes a new NumericUpDown, so this cast succeeds.
                return Control as NumericUpDown;
            }
        }

        /// <summary>
        /// Not called by the constructor, which creates its control inline.
        /// </summary>
        private static Control CreateControlInstance() { return new NumericUpDown(); }
        // Expose subset of NumericUpDown properties
        public decimal Value
        {
            get
            {
                return NumericUpDownControl.Value;
            }
            set
            {
                // NumericUpDown throws ArgumentOutOfRangeException for a value outside
                // Minimum..Maximum, so set the range before the value.
                NumericUpDownControl.Value = value;
            }
        }

        public decimal Maximum
        {
            get
            {
                return NumericUpDownControl.Maximum;
            }
            set
            {
                NumericUpDownControl.Maximum = value;
            }
        }

        public decimal Minimum
        {
            get
            {
                return NumericUpDownControl.Minimum;
            }
            set
            {
                NumericUpDownControl.Minimum = value;
            }
        }

        public decimal Increment
        {
            get
            {
                return NumericUpDownControl.Increment;
            }
            set
            {
                NumericUpDownControl.Increment = value;
            }
        }

        public int DecimalPlaces
        {
            get
            {
                return NumericUpDownControl.DecimalPlaces;
            }
            set
            {
                // NumericUpDown rejects values outside 0 to 99.
                NumericUpDownControl.DecimalPlaces = value;
            }
        }
        // Hook up NumericUpDown's events
        protected override void OnSubscribeControlEvents(Control c)
        {
            // Call the base so the base events are connected.
            base.OnSubscribeControlEvents(c);

            // Cast the control to a NumericUpDown control.
            NumericUpDown numericUpDown = (NumericUpDown)c;

            // Add the event.
            numericUpDown.ValueChanged += OnValueChanged;
        }

        // Remove NumericUpDown's events
        protected override void OnUnsubscribeControlEvents(Control c)
        {
            // Call the base method so the basic events are unsubscribed.
            base.OnUnsubscribeControlEvents(c);

            // Cast the control to a NumericUpDown control.
            NumericUpDown numericUpDown = (NumericUpDown)c;

            // Remove the ValueChanged event.
            numericUpDown.ValueChanged -= OnValueChanged;
        }

        // Declare the ValueChanged event.
        public event EventHandler ValueChanged;

        // Raise the ValueChanged event when the 
        // NumericUpDown value changes.
        private void OnValueChanged(Object sender, EventArgs e)
        {
            // Check if there are subscribers, raise ValueChanged event.
            if (ValueChanged != null)
            {
                // The sender is this item rather than the inner NumericUpDown.
                ValueChanged(this, e);
            }
        }
    }
}
