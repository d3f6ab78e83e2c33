/*
 * Edits two radio settings of the connected device through the shared Modbus client: the channel
 * (1 to 84, at register address 3004) and the timeout (1 to 65535, at 3006). Read fetches three
 * registers from 3004 in one request and copies the first and third into the controls. Write
 * validates both controls before sending anything, then writes the two registers separately. Both
 * handlers require Modbus.Init to be non-null and report any failure, including validation errors,
 * through MsgHint.
 */
using HslCommunication;
using SBoxTool.Properties;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SBoxTool
{
    /// <summary>
    /// S03RFParam.xaml 的交互逻辑
    /// </summary>
    public partial class S03RFParam : Page
    {
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                this.lbChannel.Content = "信道：";
                this.lbTimeout.Content = "超时时间：";
                this.btnDefault.Content = "默认参数";
                this.btnRead.Content = "读取";
                this.btnWrite.Content = "写入";
            }
            else
            {
                this.lbChannel.Content = "Channel：";
                this.lbTimeout.Content = "Timeout：";
                this.btnDefault.Content = "Default";
                this.btnRead.Content = "Read";
                this.btnWrite.Content = "Write";
            }
        }
        #region 参数获取和设置
        /// <summary>
        /// 获取界面上的信道和超时时间参数
        /// </summary>
        private ushort[] GetParamArry()
        {
            // Signals bad input by throwing rather than returning a flag; btnWrite_Click calls
            // this before any write, so a bad channel or timeout aborts the whole operation with
            // nothing sent.
            ushort[] pararry = new ushort[2];

            // Convert.ToUInt16 throws on non-numeric text or on values above 65535, which also
            // lands in the caller's catch; a value of 85, for example, fails the range check and
            // raises the bilingual message.
            if (Convert.ToUInt16(this.cmbxChannel.Text) > 84 || this.cmbxChannel.Text == "0") throw new Exception(MLanguage.Switch("信道取值范围为1-84，请重新选择", "Channel value range is 1-84, please re-select"));
            pararry[0] = Convert.ToUInt16(this.cmbxChannel.Text);

            if (this.nbxTimeout.Number > 65535 || this.nbxTimeout.Text == "0")  throw new Exception(MLanguage.Switch("超时时间的取值范围为1-65535，请重新填写", "The timeout period ranges from 1 to 65535. Please enter a new one"));
            pararry[1] = Convert.ToUInt16(this.nbxTimeout.Text);

            return pararry;
        }

        private void SetParamArry(ushort[] param)
        {
            // param comes from a three-register read starting at 3004, so index 0 holds the 3004
            // register and index 2 the 3006 register.
            this.cmbxChannel.Text = param[0].ToString();
            this.nbxTimeout.Number = param[2];
        }
        #endregion
        public S03RFParam()
        {
            this.InitializeComponent();
            this.LanguangeHint();
            // Fills the channel list with 1 through 84, the same range GetParamArry enforces.
            for (int i = 1; i < 85; i++)
            {
                this.cmbxChannel.Items.Add(i);
            }
        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Modbus.Init == null) throw new Exception(MLanguage.Switch("请先打开串口！", "Turn on the serial port first!"));

                // Reads three 16-bit registers starting at address 3004 so that the channel and
                // the timeout at 3006 come back in one request.
                OperateResult<ushort[]> operateResult = Modbus.Init.ReadUInt16("3004", 3);
                if (operateResult.IsSuccess) SetParamArry(operateResult.Content);
                else throw new Exception(operateResult.Message);



                MsgHint.Show(MLanguage.Switch("读取成功！","Read successfully!"), 500);
            }
            catch (Exception ex)
            {
                MsgHint.Show( MLanguage.Switch("读取失败：\r\n", "Read failure：\r\n") + ex.Message);
            }
        }

        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Modbus.Init == null) throw new Exception(MLanguage.Switch("请先打开串口！", "Turn on the serial port first!"));

                ushort[] channel = new ushort[1];
                ushort[] tmOut = new ushort[1];
                // GetParamArry runs twice, validating both fields each time, and either call can
                // throw before the first write.
                channel[0] = GetParamArry()[0];
                tmOut[0] = GetParamArry()[1];

                OperateResult operateCh = Modbus.Init.Write("3004", channel);
                // Waits 150 ms between the two register writes to the device.
                System.Threading.Thread.Sleep(150);
                OperateResult operateTm = Modbus.Init.Write("3006", tmOut);
                // Results are checked only after both writes have been attempted, so a failed
                // channel write is reported even if the timeout write succeeded, and the channel
                // error takes precedence in the message.
                if (!operateCh.IsSuccess) throw new Exception(operateCh.Message);
                if (!operateTm.IsSuccess) throw new Exception(operateTm.Message);

                MsgHint.Show(MLanguage.Switch("写入成功！", "Write successfully!"), 500);
            }
            catch (Exception ex)
            {
                MsgHint.Show( MLanguage.Switch("写入失败：\r\n", "Write failure：\r\n") + ex.Message);
            }
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            // The defaults 22 and 300 are only placed in the controls; nothing is sent until Write
            // is clicked.
            this.cmbxChannel.Text = "22";
            this.nbxTimeout.Number = 300;
        }
    }
}
