// Stands in for the HslCommunication package, which NuGet does not serve here: only the members that SBoxTool calls.

using System;
using System.Diagnostics;
using System.IO.Ports;

namespace HslCommunication.ModBus
{
    /// <summary>
    /// 串口上的 Modbus RTU 主站：03 读保持寄存器，10 写多个寄存器
    /// </summary>
    public class ModbusRtu
    {
        private readonly byte station;
        private readonly SerialPort serialPort = new SerialPort();

        /// <summary>
        /// 为 false 时，地址在报文中减一
        /// </summary>
        public bool AddressStartWithZero { get; set; }

        /// <summary>
        /// 等待应答的时间（毫秒）
        /// </summary>
        public int ReceiveTimeout { get; set; } = 1000;

        public ModbusRtu(byte station)
        {
            this.station = station;
        }

        public void SerialPortInni(Action<SerialPort> initial)
        {
            initial(this.serialPort);
        }

        public void Open()
        {
            this.serialPort.Open();
        }

        public void Close()
        {
            if (this.serialPort.IsOpen) this.serialPort.Close();
        }

        public OperateResult<byte[]> Read(string address, ushort length)
        {
            var result = new OperateResult<byte[]>();
            try
            {
                byte[] reply = this.Request(0x03, this.Header(address, length), 5 + 2 * length);
                if (reply[2] != 2 * length) throw new Exception("Reply byte count " + reply[2] + " does not match " + (2 * length));
                byte[] content = new byte[2 * length];
                Array.Copy(reply, 3, content, 0, content.Length);
                result.Content = content;
                result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                result.Message = ex.Message;
            }
            return result;
        }

        public OperateResult<ushort[]> ReadUInt16(string address, ushort length)
        {
            var result = new OperateResult<ushort[]>();
            OperateResult<byte[]> read = this.Read(address, length);
            result.IsSuccess = read.IsSuccess;
            result.Message = read.Message;
            if (read.IsSuccess)
            {
                result.Content = new ushort[length];
                for (int i = 0; i < length; i++)
                {
                    result.Content[i] = (ushort)(read.Content[2 * i] * 256 + read.Content[2 * i + 1]);
                }
            }
            return result;
        }

        public OperateResult Write(string address, ushort[] values)
        {
            byte[] data = new byte[values.Length * 2];
            for (int i = 0; i < values.Length; i++)
            {
                data[2 * i] = (byte)(values[i] >> 8);
                data[2 * i + 1] = (byte)values[i];
            }
            return this.Write(address, data);
        }

        public OperateResult Write(string address, byte[] value)
        {
            var result = new OperateResult();
            try
            {
                int registers = (value.Length + 1) / 2;
                byte[] header = this.Header(address, registers);
                byte[] pdu = new byte[5 + registers * 2];
                Array.Copy(header, pdu, 4);
                pdu[4] = (byte)(registers * 2);
                Array.Copy(value, 0, pdu, 5, value.Length);
                this.Request(0x10, pdu, 8);
                result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                result.Message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 起始地址和寄存器数量，高字节在前
        /// </summary>
        private byte[] Header(string address, int count)
        {
            int start = Convert.ToUInt16(address) - (this.AddressStartWithZero ? 0 : 1);
            return new byte[] { (byte)(start >> 8), (byte)start, (byte)(count >> 8), (byte)count };
        }

        /// <summary>
        /// 发送一帧并收取应答，检查站号、功能码和 CRC；异常应答和超时抛出异常
        /// </summary>
        private byte[] Request(byte function, byte[] data, int replyLength)
        {
            byte[] frame = new byte[data.Length + 4];
            frame[0] = this.station;
            frame[1] = function;
            Array.Copy(data, 0, frame, 2, data.Length);
            AppendCrc(frame);

            this.serialPort.DiscardInBuffer();
            this.serialPort.Write(frame, 0, frame.Length);

            byte[] reply = new byte[replyLength];
            int received = 0;
            Stopwatch watch = Stopwatch.StartNew();
            while (received < replyLength)
            {
                int remaining = this.ReceiveTimeout - (int)watch.ElapsedMilliseconds;
                if (remaining <= 0) throw new TimeoutException("No reply within " + this.ReceiveTimeout + " ms");
                this.serialPort.ReadTimeout = remaining;
                try
                {
                    received += this.serialPort.Read(reply, received, replyLength - received);
                }
                catch (TimeoutException)
                {
                    throw new TimeoutException("No reply within " + this.ReceiveTimeout + " ms");
                }
                // 异常应答只有 5 个字节
                if (received >= 2 && reply[1] == (function | 0x80)) replyLength = 5;
            }

            if (Crc16(reply, replyLength - 2) != reply[replyLength - 2] + reply[replyLength - 1] * 256) throw new Exception("CRC check failed");
            if (reply[0] != this.station) throw new Exception("Reply from station " + reply[0] + " instead of " + this.station);
            if (reply[1] == (function | 0x80)) throw new Exception("Modbus exception code " + reply[2]);
            if (reply[1] != function) throw new Exception("Reply function " + reply[1] + " instead of " + function);
            return reply;
        }

        /// <summary>
        /// CRC-16/Modbus 写在帧尾，低字节在前
        /// </summary>
        private static void AppendCrc(byte[] frame)
        {
            int crc = Crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
        }

        private static int Crc16(byte[] data, int length)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }
            return crc;
        }
    }
}
