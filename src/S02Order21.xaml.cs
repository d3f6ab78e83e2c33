/*
 * Edits the command-code settings of one selected IO point, either an X input or a Y output, over
 * Modbus. The combo box sets SelectStr, which every read, check and write uses to pick the X or Y
 * layout and one of three addresses. Changing the selection clears the fields and swaps which grid
 * is visible. Read pulls a block from the chosen address and fills the hex and number boxes from
 * fixed offsets. Write runs FormatCheck first, then WriteIOConfig packs the same layout into a
 * 106-byte block and sends it, with failures raised as exceptions and shown through MsgHint.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SBoxTool
{
    /// <summary>
    /// S02Order21.xaml 的互動邏輯
    /// </summary>
    public partial class S02Order21 : Page
    {
        /// <summary>
        /// Sets every label and both button captions to Chinese or English according to
        /// MLanguage.IsChinese; it runs from the constructor only.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                lbIoSelect.Content = "IO点选择：";

                lbHinit.Content = "提示：时间的最小单位为0.1s，最小值是0.5s";

                lbGoUpX.Content = "上升沿指令码：";
                lbGoDownX.Content = "下降沿指令码：";
                lbSetOnX.Content = "置ON指令码：";

                lbGoUpX2.Content = "上升沿发送次数：";
                lbGoDown2.Content = "下降沿发送次数：";
                lbSetOn2.Content = "置ON发送周期：";

                lbSetOnY.Content = "置ON指令码：";
                lbSetOffY.Content = "置OFF指令码：";
                lbOnIngY.Content = "瞬时ON指令码：";
                lbOnIngY2.Content = "瞬时ON时间：";

                btnRead.Content = "读取";
                btnWrite.Content = "写入";
            }
            else
            {
                lbIoSelect.Content = "IO Select: ";

                lbHinit.Content = "Hint: The minimum unit of time is 0.1s, the minimum value is 0.5s";

                lbGoUpX.Content = "RisingEdge Code: ";
                lbGoDownX.Content = "FallingEdge Code: ";
                lbSetOnX.Content = "Set ON Code: ";

                lbGoUpX2.Content = "Rising Sent Num: ";
                lbGoDown2.Content = "Falling Sent Num: ";
                lbSetOn2.Content = "Set ON Period: ";

                lbSetOnY.Content = "Set ON Code: ";
                lbSetOffY.Content = "Set OFF code: ";
                lbOnIngY.Content = "Instant ON Code: ";
                lbOnIngY2.Content = "Instant ON Time: ";

                btnRead.Content = "Read";
                btnWrite.Content = "Write";
            }
        }

        /// <summary>
        /// Text of the selected combo box item; its first character is dropped to get the point
        /// index, and whether it contains X or Y picks the layout in every read, check and write.
        /// </summary>
        private string SelectStr = "";

        public S02Order21()
        {
            InitializeComponent();

            // Captures the initial selection here because the selection handler ignores events
            // until the page is loaded.
            SelectStr = (cmbxIO.SelectedItem as ComboBoxItem).Content.ToString();

            LanguangeHint();
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Skips selection events raised before the page has loaded, since the constructor
                // already read the initial selection itself.
                if (this.IsLoaded == true)
                {
                    SelectStr = (cmbxIO.SelectedItem as ComboBoxItem).Content.ToString();

                    // Clears all fields so values shown for the previous IO point cannot be
                    // written to the newly selected one; they are filled again only by Read.
                    hbxGoUpX.Text = "";
                    hbxGoDownX.Text = "";
                    hbxSetOnX.Text = "";

                    nbxGoUpX.Text = "0";
                    nbxGoDownX.Text = "0";
                    nbxSetOnX.Text = "0";

                    hbxSetOnY.Text = "";
                    hbxSetOffY.Text = "";
                    hbxOnIngY.Text = "";
                    nbxOnIngY.Text = "0";

                    // Any item text containing Y shows the output grid; everything else shows the
                    // input grid.
                    if (SelectStr.Contains("Y"))
                    {
                        gridX.Visibility = Visibility.Hidden;
                        gridY.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        gridX.Visibility = Visibility.Visible;
                        gridY.Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Any failure, including a failed Modbus result turned into an exception, ends in the
        /// catch and is shown as a message instead of the success hint.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ReadIOConfig();

                MsgHint.Show(MLanguage.Switch("读取成功！", "Read successfully!"), 500);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validation must come first: it throws before anything is packed or sent, and it
                // also rejects a selection that is neither X nor Y, which WriteIOConfig does not
                // check itself.
                FormatCheck();

                WriteIOConfig();

                MsgHint.Show(MLanguage.Switch("写入成功！", "Write successfully!"), 500);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        // 读取IO配置
        private void ReadIOConfig()
        {
            // The text after the first character is parsed as the point index, so a selection such
            // as X2 gives 2; a non-numeric remainder makes Convert throw, and the click handler
            // shows that message.
            int idNum = Convert.ToInt32(SelectStr.Substring(1));

            // 判断是X还是Y节点
            if (SelectStr.Contains("X"))
            {
                HslCommunication.OperateResult<byte[]> read = new HslCommunication.OperateResult<byte[]>();

                if (idNum == 0)
                    read = Modbus.Init.Read("10000", 53);
                else if (idNum == 1)
                    read = Modbus.Init.Read("10100", 53);
                else if (idNum == 2)
                    read = Modbus.Init.Read("10200", 53);
                // A failed Modbus read is turned into an exception carrying the library's message.
                if (read.IsSuccess == false)
                    throw new Exception(read.Message);

                byte[] read_ = read.Content;
                // Each of the three sections starts at offset 0, 40 or 80 with a two-byte length,
                // high byte first: bytes 0 and 5 give 0*256+5 = 5 bytes of command code. The next
                // two bytes hold the send count or period, and the code bytes follow from offset
                // +4.
                int goUpLength = read_[0] * 256 + read_[1];
                int goUpNum = read_[2] * 256 + read_[3];
                // Only goUpLength bytes from offset 4 become the hex text in the box, so the zero
                // padding after the code in its slot is not shown.
                string goUp = StringFormat.ByteToHexStr(read_, 4, goUpLength);

                int goDownLength = read_[40] * 256 + read_[41];
                int goDownNum = read_[42] * 256 + read_[43];
                string goDown = StringFormat.ByteToHexStr(read_, 44, goDownLength);

                int setOnLength = read_[80] * 256 + read_[81];
                int setOnTime = read_[82] * 256 + read_[83];
                string setOn = StringFormat.ByteToHexStr(read_, 84, setOnLength);

                hbxGoUpX.Text = goUp;
                hbxGoDownX.Text = goDown;
                hbxSetOnX.Text = setOn;
                nbxGoUpX.Number = goUpNum;
                nbxGoDownX.Number = goDownNum;
                // The period is stored in milliseconds and shown in seconds: a stored 1500 becomes
                // 1.5.
                nbxSetOnX.Number = setOnTime / 1000.0;
            }
            else
            if (SelectStr.Contains("Y"))
            {
                HslCommunication.OperateResult<byte[]> read = new HslCommunication.OperateResult<byte[]>();

                if (idNum == 0)
                    read = Modbus.Init.Read("11000", 53);
                else if (idNum == 1)
                    read = Modbus.Init.Read("11100", 53);
                else if (idNum == 2)
                    read = Modbus.Init.Read("11200", 53);
                if (read.IsSuccess == false)
                    throw new Exception(read.Message);

                byte[] read_ = read.Content;
                // In the Y layout the first two sections have no number field, so their code bytes
                // begin right after the length at offsets 2 and 42; only the third section keeps
                // the length, time, code order at 80, 82 and 84.
                int setOnLength = read_[0] * 256 + read_[1];
                string setOn = StringFormat.ByteToHexStr(read_, 2, setOnLength);

                int setOffLength = read_[40] * 256 + read_[41];
                string setOff = StringFormat.ByteToHexStr(read_, 42, setOffLength);

                int onIngLength = read_[80] * 256 + read_[81];
                int onIngTime = read_[82] * 256 + read_[83];
                string onIng = StringFormat.ByteToHexStr(read_, 84, onIngLength);

                hbxSetOnY.Text = setOn;
                hbxSetOffY.Text = setOff;
                hbxOnIngY.Text = onIng;
                nbxOnIngY.Number = onIngTime / 1000.0;
            }
            else
                throw new Exception(MLanguage.Switch("IO点选择异常", "The IO point selection is abnormal"));
        }

        // 数据检查
        private void FormatCheck()
        {
            // 判断是X还是Y节点
            if (SelectStr.Contains("X"))
            {
                // 参数数据检查
                if (hbxGoUpX.Text.Replace(" ", "").Length > 40)
                    throw new Exception(MLanguage.Switch("上升沿指令码内容长度不能超过20个字节", "The content length of the ascending edge script cannot exceed 20 bytes"));

                // As in the check above, limits count hex digits after spaces are removed, so 40
                // digits equal 20 bytes; a 20-byte code fits the 36 bytes between offset 4 and the
                // next section at 40.
                if (hbxGoDownX.Text.Replace(" ", "").Length > 40)
                    throw new Exception(MLanguage.Switch("下降沿指令码内容长度不能超过20个字节", "The content length of the descending script cannot exceed 20 bytes"));

                if (hbxSetOnX.Text.Replace(" ", "").Length > 40)
                    throw new Exception(MLanguage.Switch("置ON指令码内容长度不能超过20个字节", "The content length of the ON script cannot exceed 20 bytes"));

                // Counts must lie in 0 to 100; the write packs them into two bytes high byte
                // first, so 100 is stored as 0 and 100.
                if (nbxGoUpX.Number > 100 || nbxGoUpX.Number < 0)
                    throw new Exception(MLanguage.Switch("上升沿指令码发送次数不符合规范！", "The number of times the ascending edge command code is sent does not meet the specification"));

                if (nbxGoDownX.Number > 100 || nbxGoDownX.Number < 0)
                    throw new Exception(MLanguage.Switch("下降沿指令码发送次数不符合规范！", "The number of times the falling edge command code is sent does not meet the specification"));

                // The period is in seconds from 0.5 to 60; at 60 s the written value is 60000 ms,
                // which still fits the two-byte field whose largest value is 65535.
                if (nbxSetOnX.Number < 0.5 || nbxSetOnX.Number > 60)
                    throw new Exception(MLanguage.Switch("置ON指令码发送周期不符合规范！", "The sending period of the ON script does not comply with the specification"));
            }
            else
            if (SelectStr.Contains("Y"))
            {
                // 参数数据检查
                if (hbxSetOnY.Text.Replace(" ", "").Length > 40)
                    throw new Exception(MLanguage.Switch("置ON指令码内容长度不能超过20个字节", "The content length of the ON script cannot exceed 20 bytes"));

                if (hbxSetOffY.Text.Replace(" ", "").Length > 40)
                    throw new Exception(MLanguage.Switch("置OFF指令码内容长度不能超过20个字节", "The content length of the set OFF instruction code cannot exceed 20 bytes"));

                if (hbxOnIngY.Text.Replace(" ", "").Length > 40)
                    throw new Exception(MLanguage.Switch("瞬时ON指令码内容长度不能超过20个字节", "The content length of the instantaneous ON script cannot exceed 20 bytes"));

                // Same 0.5 to 60 s range as the X period, written as milliseconds into bytes 82
                // and 83.
                if (nbxOnIngY.Number < 0.5 || nbxOnIngY.Number > 60)
                    throw new Exception(MLanguage.Switch("瞬时ON置ON时间不符合规范！", "The instantaneous on-setting time does not meet the specification"));
            }
            else
                throw new Exception(MLanguage.Switch("IO点选择异常", "The IO point selection is abnormal"));
        }

        /// <summary>
        /// Turns a hex string into bytes two digits at a time after removing spaces. An odd digit
        /// count gets a 0 inserted before the last digit, so ABC becomes AB0C and yields 0xAB,
        /// 0x0C. An empty or all-space string yields an empty array, and a non-hex digit makes
        /// Convert.ToByte throw.
        /// </summary>
        public static byte[] HexStrToByte(string hexString)
        {
            hexString = hexString.Replace(" ", ""); // 去除空格
            if ((hexString.Length % 2) != 0)
                hexString = hexString.Insert(hexString.Length - 1, "0");

            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;
        }

        // 写入IO配置
        private void WriteIOConfig()
        {
            // Positions not written stay zero, so codes shorter than their slot are padded with
            // zero bytes; the sections at offsets 0, 40 and 80 mirror the layout decoded in
            // ReadIOConfig.
            byte[] block = new byte[106];
            string id = "";
            int idNum = Convert.ToInt32(SelectStr.Substring(1));

            // 判断是X还是Y节点
            if (SelectStr.Contains("X"))
            {
                byte[] goUp = HexStrToByte(hbxGoUpX.Text);
                byte[] goDown = HexStrToByte(hbxGoDownX.Text);
                byte[] setOn = HexStrToByte(hbxSetOnX.Text);
                // Converts seconds back to milliseconds, dropping any fraction; 0.5 s gives 500,
                // stored as bytes 1 and 244 since 1*256+244 = 500.
                int time = (int)(nbxSetOnX.Number * 1000);

                // Length is written high byte first, matching how ReadIOConfig decodes it.
                block[0] = (byte)(goUp.Length / 256);
                block[1] = (byte)(goUp.Length % 256);
                block[2] = (byte)(nbxGoUpX.Number / 256);
                block[3] = (byte)(nbxGoUpX.Number % 256);
                Array.Copy(goUp, 0, block, 4, goUp.Length);

                block[40] = (byte)(goDown.Length / 256);
                block[41] = (byte)(goDown.Length % 256);
                block[42] = (byte)(nbxGoDownX.Number / 256);
                block[43] = (byte)(nbxGoDownX.Number % 256);
                Array.Copy(goDown, 0, block, 44, goDown.Length);

                block[80] = (byte)(setOn.Length / 256);
                block[81] = (byte)(setOn.Length % 256);
                block[82] = (byte)(time / 256);
                block[83] = (byte)(time % 256);
                Array.Copy(setOn, 0, block, 84, setOn.Length);

                // 选段
                if (idNum == 0)
                    id = "10000";
                else if (idNum == 1)
                    id = "10100";
                else if (idNum == 2)
                    id = "10200";

            }
            else
            if (SelectStr.Contains("Y"))
            {
                byte[] setOn = HexStrToByte(hbxSetOnY.Text);
                byte[] setOff = HexStrToByte(hbxSetOffY.Text);
                byte[] onIng = HexStrToByte(hbxOnIngY.Text);
                int time = (int)(nbxOnIngY.Number * 1000);

                // Field order here must match the Y layout that ReadIOConfig decodes, or a later
                // read would take code bytes from the wrong offsets.
                block[0] = (byte)(setOn.Length / 256);
                block[1] = (byte)(setOn.Length % 256);
                Array.Copy(setOn, 0, block, 2, setOn.Length);

                block[40] = (byte)(setOff.Length / 256);
                block[41] = (byte)(setOff.Length % 256);
                Array.Copy(setOff, 0, block, 42, setOff.Length);

                block[80] = (byte)(onIng.Length / 256);
                block[81] = (byte)(onIng.Length % 256);
                block[82] = (byte)(time / 256);
                block[83] = (byte)(time % 256);
                Array.Copy(onIng, 0, block, 84, onIng.Length);

                // 选段
                if (idNum == 0)
                    id = "11000";
                else if (idNum == 1)
                    id = "11100";
                else if (idNum == 2)
                    id = "11200";
            }

            // The whole 106-byte block, zero padding included, is written in one call to the
            // address chosen above; a failed result becomes an exception shown by the click
            // handler.
            var write = Modbus.Init.Write(id, block);
            if (write.IsSuccess == false)
                throw new Exception(write.Message);
        }
    }
}
