/*
 * Wraps one reader configuration variable in a Windows Forms input control and tracks whether the
 * user's entry differs from the stored value. The constructor picks a control by the variable's
 * type, seeds it with the current value and hooks one validation handler to its ValueChanged
 * event. Each handler first clears the bold, error and modified states, sets Error and returns on
 * an invalid entry, and otherwise bolds the control and sets Modified when the entry differs from
 * Variable.Value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GarlaFen;
using System.Drawing;

namespace PetReader_SW
{
    class ConfigUI
    {
        private bool _modified;
        public IConfigVariable Variable { get; private set; }
        public Control InputControl { get; private set; }
        public bool Modified
        {
            get { return _modified; }
            // Every assignment raises InputModified, even when the flag keeps its value, and the
            // handlers assign it on each value change.
            private set
            {
                _modified = value;
                if (InputModified != null)
                    InputModified(this, new EventArgs());
            }
        }
        public event EventHandler InputModified;

        public ConfigUI(IConfigVariable var)
        {
            Variable = var;
            // The control must exist before Text and Name are set on it below.
            InputControl = GetControlByType(var);
            // No subscriber can exist yet inside the constructor, so this raises no event.
            Modified = false;
            InputControl.Text = var.Name;
            InputControl.Name = var.ID.ToString();
        }

        public void ResetModified()
        {
            // Writing the field instead of the property skips InputModified. Error is left as it
            // was. The cast requires every control type built here to implement IVariableControl.
            _modified = false;
            ((IVariableControl)InputControl).Bold = false;
        }

        private Control GetControlByType(IConfigVariable var)
        {
            Control input = null;
            switch (var.Type)
            {
                case ConfigVariableType.Boolean:
                    input = new LabeledCheck();
                    ((LabeledCheck)input).Value = var.Value;
                    ((LabeledCheck)input).ValueChanged += cbox_CheckedChanged;
                    break;
                // The three integer kinds share one text box; their different ranges come only
                // from Variable.Min and Max in the handler.
                case ConfigVariableType.Byte:   //fall through to Long
                case ConfigVariableType.Short:  //
                case ConfigVariableType.Long:   //
                    input = new LabeledBox();
                    ((LabeledBox)input).Value = var.Value;
                    ((LabeledBox)input).ValueChanged += numberBox_ValueChanged;
                    break;
                case ConfigVariableType.ByteArray:
                    input = new LabeledBox();
                    ((LabeledBox)input).Value = var.Value;
                    ((LabeledBox)input).ValueChanged += byteArrBox_ValueChanged;
                    break;
                case ConfigVariableType.Enumerate:
                    input = new LabeledComBox();
                    foreach (KeyValuePair<int, string> KVP in var.Options)
                    {
                        ((LabeledComBox)input).Items.Add(KVP.Key + " (" + KVP.Value + ")");
                        // The stored value's first space-separated token is the option key. For
                        // example, "3 (Low)" gives key 3, so the item built from key 3 becomes
                        // selected. If no key matches, nothing is selected. Int32.Parse throws
                        // when that token isn't an integer.
                        if (KVP.Key == Int32.Parse(var.Value.Split(' ')[0]))
                            ((LabeledComBox)input).SelectedIndex = ((LabeledComBox)input).Items.Count - 1;
                    }
                    ((LabeledComBox)input).ValueChanged += combox_SelectedIndexChanged;
                    break;
                case ConfigVariableType.String:
                    input = new LabeledBox();
                    ((LabeledBox)input).Value = var.Value.Trim('"');
                    ((LabeledBox)input).ValueChanged += stringBox_ValueChanged;
                    break;
                case ConfigVariableType.MACAddress:
                    input = new LabeledMaskBox();
                    ((LabeledMaskBox)input).Value = var.Value;
                    ((LabeledMaskBox)input).ValueChanged += maskedBox_ValueChanged;
                    break;

            }
            input.BackColor = SystemColors.Control;
            return input;
        }

        private void cbox_CheckedChanged(object sender, EventArgs e)
        {
            LabeledCheck input = (LabeledCheck)InputControl;
            // There is no range check for booleans. Bold and Modified are true exactly when the
            // value string differs from the stored one.
            input.Bold = Modified = input.Value == Variable.Value ? false : true;
        }
        private void numberBox_ValueChanged(object sender, EventArgs e)
        {
            LabeledBox input = (LabeledBox)InputControl;
            input.Error = false;
            input.Bold = false;
            Modified = false;
            int newValue;
            // For example, with Min 0 and Max 255, "300" parses but exceeds Max, so Error is set
            // and Modified stays false.
            if (!Int32.TryParse(input.Value, out newValue) ||
                newValue < Variable.Min ||
                newValue > Variable.Max)
            {
                input.Error = true;
                return;
            }
            // The comparison is numeric, so "007" equals a stored "7" and isn't bolded.
            if (newValue != Int32.Parse(Variable.Value))
            {
                input.Bold = true;
                Modified = true;
            }
        }
        private void byteArrBox_ValueChanged(object sender, EventArgs e)
        {
            LabeledBox input = (LabeledBox)InputControl;
            input.Bold = false;
            input.Error = false;
            Modified = false;
            if (!isHex(input.Value))
            {
                input.Error = true;
                return;
            }
            // Min and Max count bytes here, at two hex digits each, and only whole bytes pass. For
            // example, Min 4 and Max 8 allow 8, 10, ... 16 characters. The 2L makes the product a
            // long.
            if (input.Value.Length < Variable.Min * 2L ||
                input.Value.Length > Variable.Max * 2L ||
                input.Value.Length % 2 != 0)
            {
                input.Error = true;
                return;
            }
            // The comparison is case-sensitive, so "ab" against a stored "AB" counts as modified.
            if (input.Value != Variable.Value)
            {
                input.Bold = true;
                Modified = true;
            }
        }
        private void combox_SelectedIndexChanged(object sender, EventArgs e)
        {
            LabeledComBox input = (LabeledComBox)sender;
            input.Bold = false;
            input.Error = false;
            Modified = false;
            // The text must exactly match one of the "key (text)" items built in GetControlByType.
            if (!input.Items.Contains(input.Value))
            {
                input.Error = true;
                return;
            }
            if (input.Value.Trim() != Variable.Value.Trim())
            {
                input.Bold = true;
                Modified = true;
            }
        }
        private void stringBox_ValueChanged(object sender, EventArgs e)
        {
            LabeledBox input = (LabeledBox)sender;
            input.Bold = false;
            input.Error = false;
            Modified = false;
            // Min and Max count characters here, not bytes.
            if (input.Value.Length < Variable.Min ||
                input.Value.Length > Variable.Max)
            {
                input.Error = true;
                return;
            }
            if (input.Value != Variable.Value.Trim('"'))
            {
                input.Bold = true;
                Modified = true;
            }
        }
        private void maskedBox_ValueChanged(object sender, EventArgs e)
        {
            LabeledMaskBox input = (LabeledMaskBox)sender;
            input.Bold = false;
            input.Error = false;
            Modified = false;
            // For example, "C0:A8:00:01" becomes "C0A80001", 8 characters, which passes when Min
            // is at most 4 and Max at least 4.
            string field = input.Value.Replace(":", "").Trim();
            if (!isHex(field))
            {
                input.Error = true;
                return;
            }
            if (field.Length < Variable.Min * 2L ||
                field.Length > Variable.Max * 2L ||
                field.Length % 2 != 0)
            {
                input.Error = true;
                return;
            }
            if (field != Variable.Value)
            {
                input.Bold = true;
                Modified = true;
            }
        }

        /// <summary>
        /// An empty string returns true, so empty input is rejected only by the callers' length
        /// checks.
        /// </summary>
        private bool isHex(string hex)
        {
            foreach (char c in hex)
            {
                if ((c < '0' || c > '9') &&
                    (c < 'a' || c > 'f') &&
                    (c < 'A' || c > 'F'))
                    return false;
            }
            return true;
        }
    }
}
