using System;
using System.Globalization;
using System.Windows.Input;
using System.Windows.Controls;

namespace SBoxTool
{
    class DoubleBox : TextBox
    {
        public double Number
        {
            get
            {
                try
                {
                    return Convert.ToDouble(Text.Trim(), CultureInfo.InvariantCulture);
                }
                catch
                {
                    // Text that is no number reads as zero rather than throwing.
                    return 0;
                }
            }
            set
            {
                Text = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        public DoubleBox()
        {
            //禁止中文输入法输入数字
            InputMethod.SetIsInputMethodEnabled(this, false);
            this.KeyDown += Tbxnumber_KeyDown;
        }

        private void Tbxnumber_KeyDown(object sender, KeyEventArgs e)
        {
            // NumberBox's digits and minus keys, plus both decimal point keys, without Shift.
            if ((e.Key < Key.D0 || e.Key > Key.D9) && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9)
                && e.Key != Key.OemMinus
                && e.Key != Key.Subtract
                && e.Key != Key.OemPeriod
                && e.Key != Key.Decimal
                || Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            {
                e.Handled = true;
            }
        }
    }
}
