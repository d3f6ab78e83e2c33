/*
 * Switches the serial link between normal Modbus work and firmware download as this page is shown
 * and hidden, and runs the update from a button. Showing the page closes the Modbus connection
 * `Init` and opens the raw port `UpdateSerial` on the same `PortName`; hiding it disposes that
 * port and builds a new Modbus connection. `btnUpdate` starts a `FirmwareUpdate` with the chosen
 * file's bytes, or disposes the running one. `IsUpdate` locks the main menu and the back button
 * while an update runs, and `AppendInfo` lets the update write progress text into `tbxInfo`.
 */
using HslCommunication.ModBus;
using Microsoft.Win32;
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using static SBoxTool.Modbus;

namespace SBoxTool.UI
{
    public partial class S00FirmwareUpdate : Page
    {
        /// <summary>
        /// Backing field for `IsUpdate`; it is written only inside the dispatched setter.
        /// </summary>
        private bool _isupdate;
        public bool IsUpdate
        {
            get { return _isupdate; }
            set
            {
                // `Invoke` runs the change on the UI thread and waits for it, so the setter can be
                // called from any thread and `_isupdate` is set once it returns.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (value)
                    {
                        // While an update runs, the main menu and back button are disabled so the
                        // user cannot leave the page, and the update button becomes a cancel
                        // button.
                        MainWindow.Winself.IsUpdate = true;
                        MainWindow.Winself.gridMenu.IsEnabled = false;
                        btnBack.IsEnabled = false;
                        btnUpdate.Content = MLanguage.Switch("取消升级", "Cancel Update");
                    }
                    else
                    {
                        MainWindow.Winself.IsUpdate = false;
                        MainWindow.Winself.gridMenu.IsEnabled = true;
                        btnBack.IsEnabled = true;
                        btnUpdate.Content = MLanguage.Switch("固件升级", "Firmware Update");
                    }
                    _isupdate = value;
                }));
            }
        }
        public FirmwareUpdate FmUpdate; 

        /// <summary>
        /// Marshals the text to the text box's dispatcher and waits until it is appended, so
        /// callers on other threads can report progress.
        /// </summary>
        public void AppendInfo(string msgstr)
        {
            tbxInfo.Dispatcher.Invoke(new Action(() =>
            {
                tbxInfo.AppendText(msgstr);
            }));
        }
        void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                lbTitle.Content = "SBox 固件升级";
                lbOpen.Content = "打开固件：";
                lbHint.Content = "提示信息：";
                btnUpdate.Content = "固件升级";
                btnBack.Content = "返回";
            }
            else
            {
                lbTitle.Content = "Firmware Update";
                lbOpen.Content = "Open firmware: ";
                lbHint.Content = "Hint information: ";
                btnUpdate.Content = "Firmware Update";
                btnBack.Content = "Return";
            }
        }

        public S00FirmwareUpdate()
        {
            InitializeComponent();
            // Restores the last firmware path and registers this page in
            // `FirmwareUpdate.UpdateWin`.
            tbxFilePath.Text = MainWindow.Winself.FirmwarePath;
            FirmwareUpdate.UpdateWin = this;
            LanguangeHint();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void tbxFilePath_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The path set in the constructor also raises this event before the page is loaded;
            // the check keeps that from writing the same path back, so only later edits are
            // stored.
            if (this.IsLoaded) MainWindow.Winself.FirmwarePath = tbxFilePath.Text;
        }

        private void recOpen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = "工程文件|*.bin";
            if (dialog.ShowDialog() == true)
            {
                tbxFilePath.Text = dialog.FileName; 
            }
        }

        byte[] CheckFilePath()
        {
            if (String.IsNullOrWhiteSpace(tbxFilePath.Text)) throw new Exception(MLanguage.Switch("请选择合适的升级文件！", "Please select the appropriate upgrade file!"));
            if (!File.Exists(tbxFilePath.Text)) throw new Exception(MLanguage.Switch("升级文件路径错误，不存在该文件！", "Upgrade file path error, the file does not exist!"));
            var tmpdata = File.ReadAllBytes(tbxFilePath.Text);
            // The file must be larger than 1024 bytes: a 1024-byte file throws, while a 1025-byte
            // file is returned.
            if (tmpdata.Length > 1024) return tmpdata;
            else throw new Exception(MLanguage.Switch("固件文件大小不符合规范，请检查固件文件!", "The firmware file size does not meet the specification, please check the firmware file!"));
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // During an update the button cancels by disposing the running update; `IsUpdate` is
            // not changed here.
            if (IsUpdate)
            {
                FmUpdate.Dispose();
                FmUpdate = null;
            }
            else
            {
                try
                {
                    tbxInfo.Clear();
                    // The file is checked before `IsUpdate` locks the UI, so a missing or small
                    // file throws with the page still unlocked. The catch also unlocks it when
                    // creating or starting the update throws.
                    var filedata = CheckFilePath();
                    IsUpdate = true;
                    FmUpdate = new FirmwareUpdate();
                    FmUpdate.UpdateFile(filedata);
                }
                catch (Exception ex)
                {
                    IsUpdate = false;   
                    MsgHint.Show(ex.Message);
                }
            }
        }
         
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the base info page and selects top menu entry 1 to match.
            MainWindow.Winself.TopMenuSelectID = 1;
            MainWindow.Winself.setMenuPageContent.Content = MainWindow.Winself.S01baseinfo;
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On show, the Modbus connection is closed, with errors ignored since `Init` may be
            // null. After a 100 ms pause, the same port is reopened as a plain serial port at
            // 57600 baud, 8 data bits, even parity and one stop bit.
            if (this.IsVisible)
            {
                try
                {
                    Init.Close();
                }
                catch { }
                Init = null;
                Thread.Sleep(100); 
                UpdateSerial = new SerialPort();  
                UpdateSerial.BaudRate = 57600;
                UpdateSerial.DataBits = 8;
                UpdateSerial.StopBits = StopBits.One;
                UpdateSerial.Parity = Parity.Even;
                try
                {
                    UpdateSerial.PortName = PortName;
                    UpdateSerial.Open();
                }
                catch (Exception ex)
                {
                    // The port stays closed, so a started update fails with a message. The hint is
                    // shown after the layout pass that raises this event.
                    this.Dispatcher.BeginInvoke(new Action(() => MsgHint.Show(MLanguage.Switch("打开升级串口失败：\r\n", "Failed to open the update serial port:\r\n") + ex.Message)));
                }

            }
            else
            {
                // On hide, the steps reverse: the update port is disposed, then after 50 ms a
                // Modbus RTU connection for station 1 is opened on the same port at 19200 baud,
                // 8E1, with zero-based addresses and a 1000 ms receive timeout.
                try
                {
                    UpdateSerial.Dispose();
                }
                catch { }
                UpdateSerial = null;
                Thread.Sleep(50);

                Init?.Close();
                Init = new ModbusRtu(1);
                Init.AddressStartWithZero = true;
                Init.ReceiveTimeout = 1000;
                try
                {
                    Init.SerialPortInni(sp =>
                    {
                        sp.PortName = PortName;
                        sp.BaudRate = 19200;
                        sp.DataBits = 8;
                        sp.StopBits = StopBits.One;
                        sp.Parity = Parity.Even;
                    });
                    Init.Open();
                }
                catch (Exception ex)
                {
                    // As a failed open on the base info page does: no connection, and the port
                    // shown as closed, so the user can open it again.
                    Init = null;
                    S01BaseInfo.IsOpen = false;
                    this.Dispatcher.BeginInvoke(new Action(() => MsgHint.Show(MLanguage.Switch("打开串口失败：\r\n", "Failed to open the serial port:\r\n") + ex.Message)));
                }
            }
        }
    }
}
