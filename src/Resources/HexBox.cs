using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows;

namespace SBoxTool.Resources
{
    public class HexBox : TextBox
    {
        private bool IsIncIndex = false;
        public HexBox()
        {
            // Turning off the input method keeps composed characters from bypassing the hex
            // filtering.
            System.Windows.Input.InputMethod.SetIsInputMethodEnabled(this, false);
            this.TextChanged += new TextChangedEventHandler(textbox_TextChanged);
            this.PreviewKeyDown += textbox_PreviewKeyDown;
        }
        private void textbox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Marks that a key was typed, so TextChanged moves the caret past an inserted
                // separator. Delete removes text after the caret, so the caret stays.
                IsIncIndex = e.Key != Key.Delete;
                if (e.Key == Key.Back)
                {
                    int iStart = this.SelectionStart;
                    // Backspacing just after a separator removes it together with the digit before
                    // it. For "AB CD" with the caret at 3, the result is "CD" with the caret at 1.
                    if (this.Text[iStart - 1] == ' ')
                    {
                        this.Text = this.Text.Remove(iStart - 2, 2);
                        this.SelectionStart = iStart - 2;
                        e.Handled = true;
                        return;
                    }
                    else if (this.Text[iStart - 2] == ' ') IsIncIndex = false;
                }
            }
            catch
            {
            }
        }
        private void textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The text is rebuilt from bare uppercase hex digits, then regrouped into pairs,
                // e.g. "abc1d" becomes "AB C1 D".
                string text = this.Text.ToUpper().Replace(" ", "");

                Regex reg = new Regex("[^A-F0-9]");
                if (reg.IsMatch(text))
                {
                    char dd = ' ';
                    for (int i = text.Length - 1; i >= 0; i--)
                    {
                        dd = text[i];
                        if (!(('0' <= dd && dd <= '9') || ('A' <= dd && dd <= 'F'))) text = text.Remove(i, 1);
                    }
                }

                int index = this.SelectionStart;
                if (text.Length >= 2)
                {
                    // After a typed key, a caret on a multiple of three lands on a new separator
                    // and is moved one place past it; the mark is then cleared.
                    if (index % 3 == 0 && IsIncIndex) index++;
                    for (int i = 2; i < text.Length; i += 3)
                    {
                        text = text.Insert(i, " ");
                    }
                }

                // Setting Text raises TextChanged again; the comparison ends that loop once the
                // text is already formatted.
                if (this.Text != text)
                {
                    this.Text = text;
                    this.SelectionStart = index;
                }
                IsIncIndex = false;
            }
            catch (Exception )
            {
            }
        }
    }
}
