/*
 * A WPF TextBox for signed integer entry. The constructor turns off the input method and hooks key
 * and focus events. KeyDown drops keys that are not digits or minus. Focus changes reset text that
 * fails Convert.ToInt32 to "0". Number parses the trimmed text as Int64 and gives 0 on any
 * failure.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace SBoxTool
{
    class NumberBox : TextBox
    {
        public Int64 Number
        {
            get
            {
                try
                {
                    // Trim lets surrounding spaces through, so " 42 " gives 42, while "" or a lone
                    // "-" throws and falls to 0.
                    return Convert.ToInt64(Text.Trim());
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                try
                {
                    Text = value.ToString();
                }
                catch
                {
                    Text = "0";
                }
            }
        }

        public NumberBox()
        {
            //禁止中文输入法输入数字
            InputMethod.SetIsInputMethodEnabled(this, false);
            this.KeyDown += Tbxnumber_KeyDown;
            this.IsKeyboardFocusWithinChanged += Tbxnumber_IsKeyboardFocusWithinChanged;
        }

        private void Tbxnumber_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // The handler runs on both gaining and losing focus, so the check applies in both
                // directions.
                Convert.ToInt32(this.Text);
            }
            catch (Exception)
            {
                Text = "0";
            }
        }

        private void Tbxnumber_KeyDown(object sender, KeyEventArgs e)
        {
            // Both the top-row digits and the numeric keypad are accepted, as are the two minus
            // keys, without Shift, which turns them into symbols. Any other key is marked handled.
            if ((e.Key < Key.D0 || e.Key > Key.D9) && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9)
                && e.Key != Key.OemMinus
                && e.Key != Key.Subtract
                || Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            {
                // Marking the key handled stops the TextBox from inserting its character.
                e.Handled = true;
            }
        }
    }
}
