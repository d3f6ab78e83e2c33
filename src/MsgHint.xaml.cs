/*
 * Displays a modal message window and, in one overload, returns the user's yes/no choice. The
 * static Show overloads run on the application dispatcher, so a caller on any thread blocks until
 * the dialog closes. Each builds the window through one of the two constructors, sets button
 * captions and focus, then calls ShowDialog. The second constructor adds a one-shot timer that
 * closes the window by itself, and the confirm overload reads IsOK after ShowDialog returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SBoxTool
{
    /// <summary>
    /// MsgHint.xaml 的交互逻辑
    /// </summary>
    public partial class MsgHint : Window
    {
        /// <summary>
        /// Kept in a field so the timer stays referenced until it fires; only the auto-closing
        /// constructor creates it.
        /// </summary>
        System.Threading.Timer timerClose;
        public MsgHint(string message)
        {
            this.InitializeComponent();
            
            this.tbxMessage.Text = message;
            // Layout scales with length: over 30 characters the text is left-aligned, over 180 the
            // font drops to 14, and over 300 to 12; shorter text keeps the XAML defaults. A
            // 200-character message, for example, is left-aligned at size 14.
            if (message.Length > 30)
            {
                this.tbxMessage.HorizontalContentAlignment = HorizontalAlignment.Left;
                if (message.Length > 180)
                {
                    if (message.Length > 300)
                    {
                        this.tbxMessage.FontSize = 12;
                    }
                    else
                    {
                        this.tbxMessage.FontSize = 14;
                    }
                }
            }
        }

        public MsgHint(string message,int closetime) 
        {
            this.InitializeComponent();

            this.tbxMessage.Text = message;
            if (message.Length > 30)
            {
                this.tbxMessage.HorizontalContentAlignment = HorizontalAlignment.Left;
                if (message.Length > 180)
                {
                    if (message.Length > 300)
                    {
                        this.tbxMessage.FontSize = 12;
                    }
                    else
                    {
                        this.tbxMessage.FontSize = 14;
                    }
                }
            }

            // The due time is closetime milliseconds and a period of 0 makes the callback run
            // once, so 500 gives a half-second notice.
            timerClose = new System.Threading.Timer(timerCall, this, closetime, 0);
        }
        /// <summary>
        /// 关闭窗口按钮
        /// </summary>
        private void RecCloseWin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 鼠标左键拖动窗口
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left mouse button is not down at the moment it runs;
                // the empty catch discards that.
                this.DragMove();
            }
            catch
            { }
        }

        /// <summary>
        /// Stays false unless btnYes was clicked, so leaving through the cancel button or the close
        /// rectangle counts as a no for the confirm overload of Show.
        /// </summary>
        bool IsOK=false;

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            this.IsOK = true;
            this.Close(); 
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.IsOK = false;
            this.Close();
        }

        private void timerCall(object source)
        {
            // The timer callback runs on a thread-pool thread, so disposing and closing are
            // marshalled to the window's own dispatcher.
            this.Dispatcher.Invoke(new Action(delegate
            {
                this.timerClose.Dispose();
                this.Close(); 
            }));        
        }

        /// <summary>
        /// 调用消息框
        /// </summary>
        public static void Show(string message)
        {
            try
            {
                // Invoke waits for the delegate and ShowDialog is modal, so Show returns only
                // after the window closes; any exception is swallowed.
                App.Current.Dispatcher.Invoke(new Action(delegate
                {
                    MsgHint frm = new MsgHint(message);
                    frm.btnCancel.Content = MLanguage.Switch("确认", "OK");
                    frm.btnCancel.Focus();
                    frm.ShowDialog();
                }));
            }
            catch 
            {}
        }

        public static void Show(string message,int closetime)
        {
            try
            {
                App.Current.Dispatcher.Invoke(new Action(delegate
                {
                    MsgHint frm = new MsgHint(message, closetime);
                    frm.btnCancel.Content = MLanguage.Switch("确认", "OK");
                    frm.btnCancel.Focus();
                    frm.ShowDialog();
                }));
            }
            catch
            { }
        }

        public static bool Show(string message,string hint,MessageBoxButton button)
        {
            bool res = false;
            try
            {
                App.Current.Dispatcher.Invoke(new Action(delegate
                {
                    MsgHint frm = new MsgHint(message);
                    // Only the confirm variant makes btnYes visible, and res is captured inside
                    // the delegate, so it stays false if anything throws.
                    frm.lbHint.Content = hint;
                    frm.btnYes.Visibility = System.Windows.Visibility.Visible;
                    frm.btnYes.Focus();
                    frm.ShowDialog();
                    res = frm.IsOK;
                }));
            }
            catch
            { }

            return res;
        }
    }
}
