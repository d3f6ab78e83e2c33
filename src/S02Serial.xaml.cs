/*
 * Edits the device's serial line settings and moves them as five 16-bit registers from address
 * 2000: baud low word, baud high word, data bits, stop bits and parity. GetParamArry turns the
 * radio buttons into that array for btnWrite_Click. SetParamArry maps an array read by
 * btnRead_Click back onto the buttons. Both transfers need the connection opened on the base info
 * page in Modbus.Init.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SBoxTool
{
    /// <summary>
    /// S02Serial.xaml 的交互逻辑
    /// </summary>
    public partial class S02Serial : Page
    {
        /// <summary>
        /// 多语言
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                this.lbBuad.Content = "波特率";
                this.lbCheck.Content = "奇偶校验";
                this.rdoOdd.Content = "奇校验";
                this.rdoEven.Content = "偶校验";
                this.rdoNone.Content = "无";
                this.lbData.Content = "数据位";
                this.lbStop.Content = "停止位";

                this.btnDefault.Content = "默认参数";
                this.btnRead.Content = "读取";
                this.btnWrite.Content = "写入";
            }
            else
            {
                this.lbBuad.Content = "Baud Rate";
                this.lbCheck.Content = "Parity Check";
                this.rdoOdd.Content = "Odd";
                this.rdoEven.Content = "Even";
                this.rdoNone.Content = "None";
                this.lbData.Content = "Data Bit";
                this.lbStop.Content = "Stop Bit";

                this.btnDefault.Content = "Default";
                this.btnRead.Content = "Read";
                this.btnWrite.Content = "Write";
            }
        }

        /// <summary>
        /// 获取参数设置数组
        /// </summary>
        private ushort[] GetParamArry()
        {
            ushort[] serialarry = new ushort[5];

            uint baudrate=0;
            ushort checkbit=0;
            ushort stopbit=0;
            ushort databit=0;
            
            // Every child of gridBraud is treated as a baud button whose caption is a number
            // followed by BPS, so 115200BPS parses to 115200. If none is checked the baud stays 0.
            // A non-numeric caption makes Convert throw, which btnWrite_Click reports as a write
            // failure.
            foreach (var item in gridBraud.Children)
            {
                   
                    if ((item as RadioButton).IsChecked==true)
                    {
                        baudrate = Convert.ToUInt32((item as RadioButton).Content.ToString().Replace("BPS", ""));
                    }
       
            }

            // Parity codes: odd 1, even 2, none 0, and also 0 when nothing is checked.
            if (rdoOdd.IsChecked == true)
            {
                checkbit = 1;
            }
            else if (rdoEven.IsChecked == true)
            {
                checkbit = 2;
            }
            else if (rdoNone.IsChecked == true)
            {
                checkbit = 0;
            }
            //数据位
            if (rdoDataBit8.IsChecked == true)
            {
                // Any state other than the 8-bit button being checked, including nothing checked,
                // is written as 7.
                databit = 8;
            }
            else
            {
                databit = 7;
            }
            //停止位
            if (rdoStopBit1.IsChecked == true)
            {
                // One and a half stop bits are stored as 15 because the register holds whole
                // numbers; if no stop-bit button is checked, 0 is written.
                stopbit = 1;
            }
            else if (rdoStopBit1_5.IsChecked == true)
            {
                stopbit = 15;
            }
            else if (rdoStopBit2.IsChecked == true)
            {
                stopbit = 2;
            }

            // The 32-bit baud is split across two registers: 115200 gives 115200 % 65536 = 49664
            // in [0] and 115200 / 65536 = 1 in [1], while 19200 gives 19200 and 0.
            serialarry[0] = (ushort)(baudrate % 65536);
            serialarry[1] = (ushort)(baudrate / 65536);
            serialarry[2] = databit;
            serialarry[3] = stopbit;
            serialarry[4] = checkbit;

            return serialarry;

        }

        /// <summary>
        /// 根据配置状态设置参数
        /// </summary>
        private void SetParamArry(ushort[] serialarry)
        {
            // Reverses the split, for example 49664 + 1 * 65536 = 115200.
            uint baudrate = serialarry[0] + serialarry[1] * 65536u;
            ushort checkbit = serialarry[4];
            ushort stopbit = serialarry[3];
            ushort databit = serialarry[2];

            foreach (var item in gridBraud.Children)
            {
                // Checks the first button whose caption, without BPS, equals the value; a rate
                // with no matching button leaves the baud buttons as they were.
                if ((item as RadioButton).Content.ToString().Replace("BPS", "") == baudrate.ToString())
                {
                    (item as RadioButton).IsChecked = true;
                    break;
                }
            }

            // Parity codes other than 0, 1 and 2, and stop-bit codes other than 1, 15 and 2, leave
            // those buttons unchanged, whereas any data-bit value but 8 selects 7.
            if (checkbit == 1)
            {
                rdoOdd.IsChecked = true;
            }
            else if (checkbit == 2)
            {
                rdoEven.IsChecked = true;
            }
            else if (checkbit == 0)
            {
                rdoNone.IsChecked = true;
            }
            //数据位 
            if (databit == 8)
            {
                rdoDataBit8.IsChecked = true;
            }
            else
            {
                rdoDataBit7.IsChecked = true;
            }
            //停止位 
            if (stopbit == 1)
            {
                rdoStopBit1.IsChecked = true;
            }
            else if (stopbit == 15)
            {
                rdoStopBit1_5.IsChecked = true;
            }
            else if (stopbit == 2)
            {
                rdoStopBit2.IsChecked = true;
            }
        }

        public S02Serial()
        {
            this.InitializeComponent();
            LanguangeHint();
        }

        private void rdoOdd_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void rdoEven_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void rdoNone_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Modbus.Init == null) throw new Exception(MLanguage.Switch("请先打开串口！", "Turn on the serial port first!"));

                // Reads the five registers in one request; on success Content holds them in the
                // order GetParamArry builds them.
                var oparr = Modbus.Init.ReadUInt16("2000", 5);
                if (oparr.IsSuccess)
                {
                    SetParamArry(oparr.Content);
                }
                else
                {
                    // The library's own failure message is rethrown so the catch shows it after
                    // the localized prefix.
                    throw new Exception(oparr.Message);
                }

                MsgHint.Show(MLanguage.Switch("读取成功！", "Read successfully!"), 500);
            }
            catch(Exception ee)
            {
                MsgHint.Show(MLanguage.Switch("读取失败：\r\n", "Read failure：\r\n") + ee.Message);
            }
        }

        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Modbus.Init == null) throw new Exception(MLanguage.Switch("请先打开串口！", "Turn on the serial port first!"));

                // Sends the array from GetParamArry in a single write to address 2000; a failed
                // result becomes an exception carrying its message.
                var opw = Modbus.Init.Write("2000", GetParamArry());
                if (opw.IsSuccess)
                    MsgHint.Show(MLanguage.Switch("写入成功！", "Write successfully!"), 500);
                else
                    throw new Exception(opw.Message);
            }
            catch (Exception ee)
            {
                MsgHint.Show(MLanguage.Switch("写入失败：\r\n", "Write failure：\r\n") + ee.Message);
            }
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            // Restores 19200 baud, even parity, one stop bit and 8 data bits, the settings the
            // base info page opens the port with; nothing reaches the device until Write is
            // clicked.
            this.rdoBaud19200.IsChecked = true;
            this.rdoEven.IsChecked = true;
            this.rdoStopBit1.IsChecked = true;
            this.rdoDataBit8.IsChecked = true;
        }
    }
}
