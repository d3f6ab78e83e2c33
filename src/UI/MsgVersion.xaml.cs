/*
 * Shows a small draggable about dialog with bilingual labels, the build time of the running
 * executable and a website hyperlink. The main window's help icon opens it modally, and it closes
 * through its own close rectangle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace SBoxTool.UI
{
    /// <summary>
    /// MsgVersion.xaml 的交互逻辑
    /// </summary>
    public partial class MsgVersion : Window
    {
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                this.lbversion.Content = "版本信息：";
                this.lbtime.Content = "生成时间：";
                this.lbweb.Content = "公司网站：";
             }
            else
            {
                this.lbversion.Content = "Version Info：";
                this.lbtime.Content = "Build Time：";              
                this.lbweb.Content = "Company Website：";
            }
        }
        public MsgVersion()
        {
            InitializeComponent();
            LanguangeHint();
            // The build time is the file system's last-write time of the executing assembly's
            // file, shown as year-month-day and 24-hour time to the second.
            this.lbCreatTime.Content = System.IO.File.GetLastWriteTime(System.Reflection.Assembly.GetExecutingAssembly().Location).ToString("yyyy-MM-dd HH:mm:ss");

        }

        private void RecCloseWin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void linkDmsite_Click(object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;
            // Opens the hyperlink's absolute URI through Process.Start; the program that handles
            // it depends on the system.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(link.NavigateUri.AbsoluteUri));
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Uses the same drag handling as the main window's title bar, so the borderless dialog
            // can be moved by its grid.
            try
            {
                this.DragMove();//拖动窗体（前提窗体负有MouseLeftButtonDown事件）
            }
            catch { }//catch避免拖动未激活窗体时出错
        }
    }
}
