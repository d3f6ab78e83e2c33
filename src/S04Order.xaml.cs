/*
 * Each time the page loads, decides from the firmware version string read from the device whether
 * the instruction-configuration sub-page can be shown. By default it shows an unsupported-version
 * hint and an empty frame, and only a device reporting version 1.2 gets an S02Order21 page placed
 * in fmPage.
 */
using HslCommunication;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace SBoxTool
{
    /// <summary>
    /// S04Order.xaml 的交互逻辑
    /// </summary>
    public partial class S04Order : Page
    {
        public S04Order()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            //版本v1.2的指令配置使用旧界面

            try
            {
                // Resetting first means that a missing connection, a read error or any other
                // version leaves the hint visible and the frame empty.
                this.tbxHint.Text = MLanguage.Switch("该版本暂不支持此功能！",
                    "This feature is not currently supported in this version!");
                this.fmPage.Content = null;

                if (Modbus.Init == null) return;

                // Reads 20 units from address 1000 as raw bytes, which are then decoded as ASCII
                // text.
                OperateResult<byte[]> operateVersion = Modbus.Init.Read("1000", 20);
                if (operateVersion.Content == null) throw new Exception(
                    MLanguage.Switch("读设备版本信息失败！", "Description Failed to read the device version!"));
                string strVer = Encoding.ASCII.GetString(operateVersion.Content);
                // NUL padding is stripped so that trailing zero bytes don't end up in the version
                // fields.
                strVer = strVer.Replace("\0", "");

                // Takes the text after "/V": e.g. "ABC/V1.2.7" yields "1.2.7", which splits into
                // "1", "2", "7" and matches version 1.2; parse errors are caught below and shown
                // through MsgHint.
                int lcIndex = strVer.IndexOf("/V");
                string strcopVer = strVer.Substring(lcIndex + 2);

                string[] arrayVer = strcopVer.Split('.');
                if (arrayVer[0] == "1" && Convert.ToInt32(arrayVer[1]) == 2)
                {
                    S02Order21 s02Order21 = new S02Order21();
                    this.fmPage.Content = s02Order21;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }

        }
    }
}
