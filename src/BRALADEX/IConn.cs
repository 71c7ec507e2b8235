using System;
using System.Threading.Tasks;

namespace BRALADEX
{
    /// <summary>
    /// How the device is reached. The value is also the way the device reports in the GRBL
    /// reliable-mode status, so 0 stays free for "off".
    /// </summary>
    public enum LinkWay
    {
        UART = 1,
        BLE = 2
    }

    /// <summary>
    /// A link to the device: it sends frames through its CommandSender and hands what it receives
    /// to its CommandPicker, or to a replacement, such as the connection bridge's relay.
    /// </summary>
    public interface IConn
    {
        bool Sending { get; }
        bool Connected { get; }
        Device Device { get; }
        CommandPicker Picker { get; }
        CommandSender Sender { get; }
        ConnHelper Helper { get; }
        LinkWay Way { get; }
        ConnStat Stat { get; }

        void Configure(params object[] param);
        Task<(bool, string)> Connect(int try_times = 1);
        void BreakConnection();
        void ReplaceOnDataReceived(Action<byte[]> action);
        void RestoreOnDataReceived();
        (bool, string) SendData(byte[] data, CommandSender.Type type = CommandSender.Type.Command);
        void SendDataWithFreqLimit(byte[] data);
    }
}
