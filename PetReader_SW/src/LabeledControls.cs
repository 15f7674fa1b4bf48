/*
 * The input controls ConfigUI builds for a variable: a label (Text) beside an input whose entry is
 * Value. Error marks the entry as wrong, Bold as changed; ValueChanged is raised on each edit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PetReader_SW
{
    public abstract class LabeledInput : UserControl, IVariableControl
    {
        /// <summary>
        /// The label is a fixed 200 pixels wide, so every input starts at x = 200 and labels line
        /// up in a column.
        /// </summary>
        private readonly Label label = new Label() { AutoSize = false, Width = 200, TextAlign = ContentAlignment.MiddleLeft };
        protected readonly Control input;
        private bool error;

        public event EventHandler ValueChanged;

        /// <summary>
        /// The label goes at x = 0 and the input at x = label.Width, and the label takes the
        /// input's height. The control is sized to end at the input's right edge: 200 + 160 = 360
        /// wide.
        /// </summary>
        protected LabeledInput(Control box)
        {
            input = box;
            box.Location = new Point(label.Width, 0);
            box.Width = 160;
            label.Height = box.Height;
            Controls.Add(label);
            Controls.Add(box);
            Size = new Size(box.Right, box.Height);
        }

        /// <summary>
        /// Text is redirected to the label, so setting a control's Text changes its caption and not
        /// its entry.
        /// </summary>
        public override string Text { get { return label.Text; } set { label.Text = value; } }

        public abstract string Value { get; set; }

        /// <summary>
        /// Each set builds a new Font from the input's current font, so only the bold style
        /// changes; the getter reads the style back from the input.
        /// </summary>
        public bool Bold
        {
            get { return input.Font.Bold; }
            set { input.Font = new Font(input.Font, value ? FontStyle.Bold : FontStyle.Regular); }
        }

        /// <summary>
        /// A false value calls ResetBackColor, which puts back the input's default colour rather
        /// than a fixed one.
        /// </summary>
        public bool Error
        {
            get { return error; }
            set
            {
                error = value;
                if (value) input.BackColor = Color.LightPink; else input.ResetBackColor();
            }
        }

        /// <summary>
        /// Handlers get this control as the sender rather than the inner TextBox, ComboBox or
        /// CheckBox.
        /// </summary>
        protected void OnValueChanged(object sender, EventArgs e)
        {
            if (ValueChanged != null) ValueChanged(this, e);
        }
    }

    public class LabeledBox : LabeledInput
    {
        /// <summary>
        /// TextChanged also fires when Value is set from code, so loading a value raises
        /// ValueChanged as well.
        /// </summary>
        public LabeledBox() : base(new TextBox()) { input.TextChanged += OnValueChanged; }
        public override string Value { get { return input.Text; } set { input.Text = value; } }
    }

    public class LabeledMaskBox : LabeledInput
    {
        public LabeledMaskBox() : base(new MaskedTextBox()) { input.TextChanged += OnValueChanged; }
        public override string Value { get { return input.Text; } set { input.Text = value; } }
    }

    public class LabeledComBox : LabeledInput
    {
        public LabeledComBox() : base(new ComboBox()) { input.TextChanged += OnValueChanged; }
        public override string Value { get { return input.Text; } set { input.Text = value; } }
        /// <summary>
        /// These casts hold because the constructor always passes a ComboBox as the input.
        /// </summary>
        public ComboBox.ObjectCollection Items { get { return ((ComboBox)input).Items; } }
        public int SelectedIndex { get { return ((ComboBox)input).SelectedIndex; } set { ((ComboBox)input).SelectedIndex = value; } }
    }

    /// <summary>
    /// Boolean variables hold "1" or "0".
    /// </summary>
    public class LabeledCheck : LabeledInput
    {
        public LabeledCheck() : base(new CheckBox()) { ((CheckBox)input).CheckedChanged += OnValueChanged; }
        public override string Value
        {
            get { return ((CheckBox)input).Checked ? "1" : "0"; }
            // Any text other than exactly "1", such as "true" or " 1", leaves the box unchecked.
            set { ((CheckBox)input).Checked = value == "1"; }
        }
    }
}
