/*
 * Lets the user edit six ASCII text commands and move them to and from a device through the shared
 * Modbus.Init connection. Reading fills six text boxes from consecutive blocks starting at address
 * 4000, and writing turns each box into a fixed 240-byte buffer with GetForamtByte, then sends it
 * to the same addresses. Both buttons need Modbus.Init to be set first; otherwise they show an
 * error message and transfer nothing.
 */
using HslCommunication;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace SBoxTool
{
    /// <summary>
    /// S01Order20.xaml 的交互逻辑
    /// </summary>
    public partial class S01Order20 : Page
    {
        public S01Order20()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Reads blocks in order 1 to 6 and stops at the first failure, so the boxes for blocks
        /// that were already read keep their new text. Any exception, including the
        /// missing-connection check, ends up in a single error message.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (null==Modbus.Init)throw new Exception("请先打开串口！");
                

                // Each read requests a length of 120 at an address 120 past the previous one. With
                // two-byte registers, that is 240 bytes, the same size that btnWrite_Click writes.
                OperateResult<byte[]> readresult1 = Modbus.Init.Read("4000", 120);
                // ASCII decoding keeps the zero padding as '\0' characters in the text box, and
                // GetForamtByte removes them again before writing.
                if (readresult1.IsSuccess) tbxOrder1.Text = Encoding.ASCII.GetString(readresult1.Content);
                else throw new Exception(readresult1.Message);

                OperateResult<byte[]> readresult2 = Modbus.Init.Read("4120", 120);
                if (readresult2.IsSuccess) tbxOrder2.Text = Encoding.ASCII.GetString(readresult2.Content);
                else throw new Exception(readresult2.Message);

                OperateResult<byte[]> readresult3 = Modbus.Init.Read("4240", 120);
                if (readresult3.IsSuccess) tbxOrder3.Text = Encoding.ASCII.GetString(readresult3.Content);
                else throw new Exception(readresult3.Message);

                OperateResult<byte[]> readresult4 = Modbus.Init.Read("4360", 120);
                if (readresult4.IsSuccess) tbxOrder4.Text = Encoding.ASCII.GetString(readresult4.Content);
                else throw new Exception(readresult4.Message);

                OperateResult<byte[]> readresult5 = Modbus.Init.Read("4480", 120);
                if (readresult5.IsSuccess) tbxOrder5.Text = Encoding.ASCII.GetString(readresult5.Content);
                else throw new Exception(readresult5.Message);

                OperateResult<byte[]> readresult6 = Modbus.Init.Read("4600", 120);
                if (readresult6.IsSuccess) tbxOrder6.Text = Encoding.ASCII.GetString(readresult6.Content);
                else throw new Exception(readresult6.Message);

                MsgHint.Show("读取成功！",500);
            }
            catch (Exception ex)
            {
                MsgHint.Show("读取失败："+ Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// All six buffers are built before any write, so text that is too long aborts the whole
        /// operation without sending anything.
        /// </summary>
        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (null == Modbus.Init) throw new Exception("请先打开串口！");

                //指令1~6,每段字符长240，共1440
                byte[]Order1byte = GetForamtByte(1, tbxOrder1.Text);
                byte[]Order2byte = GetForamtByte(2, tbxOrder2.Text);
                byte[]Order3byte = GetForamtByte(3, tbxOrder3.Text);
                byte[]Order4byte = GetForamtByte(4, tbxOrder4.Text);
                byte[]Order5byte = GetForamtByte(5, tbxOrder5.Text);
                byte[]Order6byte = GetForamtByte(6, tbxOrder6.Text);

                // All six writes are sent before any result is checked, so a failed block does not
                // stop the blocks after it. Only the first failure, in block order, is reported.
                OperateResult operateResult1 = Modbus.Init.Write("4000", Order1byte);
                OperateResult operateResult2 = Modbus.Init.Write("4120", Order2byte);
                OperateResult operateResult3 = Modbus.Init.Write("4240", Order3byte);
                OperateResult operateResult4 = Modbus.Init.Write("4360", Order4byte);
                OperateResult operateResult5 = Modbus.Init.Write("4480", Order5byte);
                OperateResult operateResult6 = Modbus.Init.Write("4600", Order6byte);

                if (!operateResult1.IsSuccess) throw new Exception("写入1号指令错误-"+operateResult1.Message);
                if (!operateResult2.IsSuccess) throw new Exception("写入2号指令错误-"+operateResult2.Message);
                if (!operateResult3.IsSuccess) throw new Exception("写入3号指令错误-"+operateResult3.Message);
                if (!operateResult4.IsSuccess) throw new Exception("写入4号指令错误-"+operateResult4.Message);
                if (!operateResult5.IsSuccess) throw new Exception("写入5号指令错误-"+operateResult5.Message);
                if (!operateResult6.IsSuccess) throw new Exception("写入6号指令错误-"+operateResult6.Message);

                MsgHint.Show("写入成功！", 500);
            }
            catch (Exception ex)
            {
                MsgHint.Show("写入失败："+ Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Returns a 240-byte buffer with the ASCII bytes of the text at the start and zeros after
        /// them. For example, "AB" gives 65, 66 followed by 238 zeros. The order number is used
        /// only in the error message.
        /// </summary>
        private byte[] GetForamtByte(int order,string oederstr)
        {
            // Removing '\0' means padding read back from the device does not count toward the
            // limit. Characters outside ASCII become '?'.
            byte[] oederbyte = Encoding.ASCII.GetBytes(oederstr.Replace("\0", ""));

            if (oederbyte.Length > 240)
            {
                throw new Exception(order + "号指令长度过长，请重新编辑！");
            }

            byte[] res = new byte[240];

            Array.Copy(oederbyte, res, oederbyte.Length);

            return res;
        }

        /// <summary>
        /// Clears only the text boxes. The device is unchanged until Write is pressed.
        /// </summary>
        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            tbxOrder1.Text = "";
            tbxOrder2.Text = "";
            tbxOrder3.Text = "";
            tbxOrder4.Text = "";
            tbxOrder5.Text = "";
            tbxOrder6.Text = "";
        }
    }

}
