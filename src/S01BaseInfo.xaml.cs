/*
 * Lets the user pick a serial port, open or close the shared Modbus RTU connection kept in
 * Modbus.Init, and read the device's version and ID. Port state lives in static members, so it
 * survives when the page is re-created. The IsOpen setter pushes that state into the controls of
 * the newest instance, which Page_Loaded relies on by assigning IsOpen to itself. The firmware
 * update page can only be reached while the port is open.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;

namespace SBoxTool
{
    /// <summary>
    /// S01BaseInfo.xaml 的交互逻辑
    /// </summary>
    public partial class S01BaseInfo : Page
    {
        /// <summary>
        /// Set by each constructor to the newest instance; the IsOpen setter writes to its
        /// controls, so IsOpen can only be assigned after a page has been constructed.
        /// </summary>
        public static S01BaseInfo WinSelf;
        /// <summary>
        /// Port name from the last successful open, put back into the combo box when a new page
        /// loads while the port is still open; cleared on close.
        /// </summary>
        public static string ComText { get; set; }
        /// <summary>
        /// 串口是否打开
        /// </summary>
        private static bool _isopen;
        public static bool IsOpen
        {
            get
            { 
                return _isopen; 
            }
            set
            {
                if(value)
                {
                    WinSelf.epsOpen.Visibility = Visibility.Visible;
                    WinSelf.cmbxComPort.IsEnabled = false;
                    WinSelf.btnComSet.Content = MLanguage.Switch("关闭串口", "Close ComPort");
                }
                else
                {
                    WinSelf.epsOpen.Visibility = Visibility.Hidden;
                    WinSelf.cmbxComPort.IsEnabled = true;
                    WinSelf.btnComSet.Content = MLanguage.Switch("打开串口", "Open ComPort");
                }
                _isopen = value;
            }
        }

        /// <summary>
        /// 串口列表刷新
        /// </summary>
        private void RefrushPortList()
        {
            try
            {
                //保存当前值
                string comtext = cmbxComPort.Text;

                //清空下拉框
                cmbxComPort.Items.Clear();

                //获取包含指定字符的端口
                string[] ports = SerialPort.GetPortNames();
                if (ports == null) return;
                
                // Only names containing COM are listed, and the earlier text is put back
                // afterwards because clearing Items would lose it.
                foreach (string item in ports)
                {
                    if (item.Contains("COM")) cmbxComPort.Items.Add(item);
                }

                cmbxComPort.Text = comtext;
            }
            catch
            { }
        }

        /// <summary>
        /// 多语言提示
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                this.lbTitle.Content = "SBox 基本信息";
                this.lbPort.Content = "通信端口：";
                this.lbVF.Content = "版本信息：";
                this.lbDevid.Content = "设备ID：";

                this.btnComSet.Content = "打开串口";
                this.btnRead.Content = "读取信息";
                this.btnUpdate.Content = "固件升级";
            }
            else
            {
                this.lbTitle.Content = "SBox Base Info";
                this.lbPort.Content = "ComPort:";
                this.lbVF.Content = "Version:";
                this.lbDevid.Content = "DeviceID:";

                this.btnComSet.Content = "Open ComPort";
                this.btnRead.Content = "Read Info";
                this.btnUpdate.Content = "Firmware Update";
            }
        }

        public S01BaseInfo()
        {
            this.InitializeComponent();
            WinSelf = this;

            LanguangeHint();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.RefrushPortList();
            this.cmbxComPort.SelectedIndex = 0;

            // A freshly loaded page selects the first port, but an open connection overrides that
            // with the port in use; reassigning IsOpen then repaints this instance's indicator and
            // buttons.
            if (IsOpen)
                this.cmbxComPort.Text = ComText;
            IsOpen = IsOpen;
        }

        private void btnComSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsOpen)
                {                    
                    if (string.IsNullOrWhiteSpace(this.cmbxComPort.Text) )
                    { MsgHint.Show(MLanguage.Switch("请先选择合适的串口再进行配置！", "Please select the appropriate serial port before configuration!"));  return; }

                    //首先关闭串口
                    Modbus.Init?.Close();

                    //串口参数设置
                    Modbus.Init = new HslCommunication.ModBus.ModbusRtu(1);
                    // Station 1, addresses taken as given from zero, and a one-second reply
                    // timeout. The line settings below (19200 baud, 8 data bits, even parity, one
                    // stop bit) match the defaults on the serial settings page.
                    Modbus.Init.AddressStartWithZero = true;
                    Modbus.Init.ReceiveTimeout = 1000;
                    Modbus.Init.SerialPortInni(sp =>
                    {
                        sp.PortName = this.cmbxComPort.Text;
                        sp.BaudRate = 19200;
                        sp.DataBits = 8;
                        sp.StopBits = StopBits.One;
                        sp.Parity = Parity.Even;
                    });
                    // State is recorded only after Open succeeds; if Open throws, control goes to
                    // the catch below with IsOpen still false.
                    Modbus.Init.Open();
                    Modbus.PortName = this.cmbxComPort.Text;
                    ComText = this.cmbxComPort.Text;
                    IsOpen = true;

                    MsgHint.Show(MLanguage.Switch("打开串口成功。", "Enabling the serial port succeeded."), 500);
                }
                else
                {
                    // Errors from Close are ignored and the connection is dropped either way, so
                    // this branch always ends in the closed state.
                    ComText = "";
                    try
                    {
                        Modbus.Init?.Close();
                    }
                    catch
                    { }

                    Modbus.Init = null;
                    IsOpen = false;

                    MsgHint.Show(MLanguage.Switch("关闭串口成功。", "Shut down the serial port successfully."),500);
                }
            }
            catch(Exception ee)
            {
                // A failure while opening discards the half-configured connection, so later reads
                // report that the port is not open, and then the error text is shown.
                try
                {
                    Modbus.Init?.Close();
                }
                catch
                { }
                Modbus.Init = null;

                MsgHint.Show(MLanguage.Switch("打开串口失败：\r\n", "Failed to open the serial port:\r\n") + ee.Message);
            }
        }

        private void ReadDevBaseInfo()
        {
            // Throwing rather than returning lets btnRead_Click show one failure message whatever
            // the cause.
            if (Modbus.Init == null) throw new Exception(MLanguage.Switch("请先打开串口！", "Turn on the serial port first!"));

            // Reads 20 units from address 1000 for the version and 32 from 1020 for the device ID;
            // a null Content marks a failed read.
            var operateVersion = Modbus.Init.Read("1000", 20);
            var operateDeviceId = Modbus.Init.Read("1020", 32);
            if (operateVersion.Content == null || operateDeviceId.Content == null) throw new Exception(MLanguage.Switch("读设备基本信息失败！", "Failed to read the basic device information!"));


            // The bytes are decoded as ASCII and NUL characters are removed, so a short string in
            // a fixed-size block shows no trailing padding.
            this.lbVersion.Content = Encoding.ASCII.GetString(operateVersion.Content).Replace("\0", "");
            this.lbDeviceId.Text = Encoding.ASCII.GetString(operateDeviceId.Content).Replace("\0", "");
        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ReadDevBaseInfo();
                MsgHint.Show(MLanguage.Switch("读取成功！", "Read successfully!"), 500);
            }
            catch(Exception ee)
            {
                MsgHint.Show(MLanguage.Switch("读取失败：\r\n","Read failure：\r\n") + ee.Message);
            }
        }

        private void cmbxComPort_DropDownOpened(object sender, EventArgs e)
        {
            RefrushPortList();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The update page replaces this page in the main window's content host; without an
            // open port the user only gets a hint.
            if(IsOpen)
            {
                UI.S00FirmwareUpdate frm = new UI.S00FirmwareUpdate();
                MainWindow.Winself.setMenuPageContent.Content = frm;
            }
            else
            {
                MsgHint.Show(MLanguage.Switch("请先打开串口再进入固件升级页面!", "Please open the serial port first and then go to the firmware upgrade page!"));
             }
        }
    }
}
