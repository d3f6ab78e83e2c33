using HslCommunication.ModBus;
using System.IO.Ports;

namespace SBoxTool
{
    /// <summary>
    /// 各页面共用的串口连接
    /// </summary>
    static class Modbus
    {
        /// <summary>
        /// 打开的 Modbus RTU 连接，串口关闭时为 null
        /// </summary>
        public static ModbusRtu Init;

        /// <summary>
        /// 打开的串口名
        /// </summary>
        public static string PortName;

        /// <summary>
        /// 固件升级用的原始串口
        /// </summary>
        public static SerialPort UpdateSerial;
    }
}
