/*
 * Links to the device over a serial port. Connect opens the configured port, starts a background
 * read thread and sends the legacy verify frame; it succeeds only if a verify reply raises the
 * Device's verify counter in time. Outgoing frames pass through CommandSender to Tx, which writes
 * them under a lock on stat. ReadLoop passes incoming bytes to OnDataReceived, normally
 * CommandPicker, whose frames CommandResolver writes into Device. The serial field ties these
 * together: ReadLoop keeps running only while serial is its own port, and BreakUartConnection
 * clears serial first, then waits for the thread, then closes the port.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Library.Extension;
using static Library.Helper.AsyncHelper;

namespace BRALADEX
{
    /// <summary>
    /// The link over the device's USB serial port, built like ConnBle on MySerial. The port is read
    /// by a thread of its own, as Mono never raises SerialPort.DataReceived.
    /// </summary>
    internal class ConnUart : IConn
    {
        public bool Sending => sender.Sending;
        public bool Connected => serial != null && serial.IsOpen;
        private readonly Device _device = new Device();
        public Device Device => _device;
        public CommandPicker Picker => picker;
        public CommandSender Sender => sender;
        public ConnHelper Helper => helper;
        public LinkWay Way => LinkWay.UART;

        private readonly ConnStat stat = new ConnStat();
        public ConnStat Stat => stat;

        private ConnHelper helper;
        private readonly log4net.ILog log = Library.Helper.LogHelper.GetLogger("ConnUart");
        /// <summary>
        /// The consumer of raw reads. ReplaceOnDataReceived lets other code take the bytes in place
        /// of the picker, and RestoreOnDataReceived sets the picker back.
        /// </summary>
        private Action<byte[]> OnDataReceived;
        private MySerial serial;
        private Thread reader;
        private CommandSender sender;
        private CommandPicker picker;
        private CommandResolver resolver;

        /// <summary>
        /// Set only by Configure, which must run before Connect.
        /// </summary>
        private string para_port = "";

        public ConnUart()
        {
            // Build order matters: resolver writes into _device, picker feeds resolver, and
            // RestoreOnDataReceived needs picker to exist.
            sender = new CommandSender(Tx);
            sender.SetSpeedLimitEnable(true);
            resolver = new CommandResolver(_device);
            picker = new CommandPicker(resolver.ResolveCommand);
            helper = new ConnHelper(this);
            RestoreOnDataReceived();
        }

        public void Configure(params object[] param)
        {
            // param[0] must be the port name as a string; the cast throws otherwise.
            para_port = (string)param[0];
        }

        /// <summary>
        /// Opens the configured port and verifies the device on it, up to try_times times.
        /// </summary>
        public async Task<(bool, string)> Connect(int try_times = 1)
        {
            (bool, string) res = (false, "");
            // A try_times of 0 or less returns (false, "") without any attempt. Each failed
            // attempt waits 900 ms, and the result of the last attempt is returned.
            while (try_times > 0)
            {
                log.Info($"Connect device on {para_port}...");
                res = await ConnectUartAndVerify(para_port);
                if (res.Item1)
                {
                    log.Info($"Connect device success!");
                    break;
                }
                log.Info($"Connect device failed:{res.Item2}");
                await Task.Delay(900);
                try_times--;
            }
            return res;
        }

        private async Task<(bool, string)> ConnectUartAndVerify(string port)
        {
            // Any earlier port and read thread are shut down before the new port is opened.
            BreakUartConnection();
            // ReadTimeout bounds each Read, so ReadLoop rechecks serial at least every 100 ms.
            var s = new MySerial { PortName = port, BaudRate = 115200, ReadTimeout = 100 };
            try
            {
                s.Open();
            }
            catch (Exception ex)
            {
                s.Dispose();
                return (false, $"Open port {port} failed:{ex.Message}");
            }
            // serial must be set before the thread starts, because ReadLoop's loop condition
            // requires serial == s.
            serial = s;
            reader = new Thread(() => ReadLoop(s)) { IsBackground = true, Name = "ConnUart-Rx" };
            reader.Start();

            // A snapshot of the counter; success means the resolver raised it after this point.
            var update = Device.verify.update;
            // Raw bytes are recorded so that a failure can show what actually arrived.
            picker.RecordRestart();
            SendData(Commands.GetDeviceInfoLegency);
            var verify_res = await WaitToTrue(() => Device.verify.update != update, 1000, 100);
            var res = picker.RecordStop();

            if (!verify_res)
            {
                BreakUartConnection();
                if (res.Count == 0)
                    return (false, "No data response.");
                // A hex dump of every byte received while waiting.
                return (false, $"Wrong data response:{res.ToArray().ToString(Disp.Hex, " ")}");
            }
            return (true, "Connect to device success.");
        }

        public void BreakConnection()
        {
            BreakUartConnection();
        }

        public void ReplaceOnDataReceived(Action<byte[]> action)
        {
            OnDataReceived = action;
        }

        public void RestoreOnDataReceived()
        {
            OnDataReceived = picker.ProcessNewData;
        }

        public (bool, string) SendData(byte[] data, CommandSender.Type type = CommandSender.Type.Command)
        {
            // Always reports success; Tx discards any write exception.
            sender.SendData(data, type);
            return (true, "OK");
        }

        /// <summary>
        /// A serial port takes status queries as fast as they come, so this queues each one unthrottled.
        /// </summary>
        public void SendDataWithFreqLimit(byte[] data)
        {
            SendData(data);
        }

        private void Tx(byte[] data)
        {
            try
            {
                // serial is read once; after a break s is null, and the resulting exception is
                // caught, so nothing is counted.
                var s = serial;
                lock (stat)
                {
                    s.Write(data);
                }
                // Only bytes from a write that returned are counted.
                stat.TxCnt += data.Length;
            }
            catch { }
        }

        /// <summary>
        /// Hands each read on to the current consumer; a failing port, such as an unplugged
        /// cable, closes the link.
        /// </summary>
        private void ReadLoop(MySerial s)
        {
            var buf = new byte[4096];
            // Comparing against s stops the thread of an old port even after a newer port has been
            // set.
            while (serial == s && s.IsOpen)
            {
                int n;
                try
                {
                    n = s.Read(buf, 0, buf.Length);
                }
                catch (TimeoutException)
                {
                    // A timeout only means no data arrived within 100 ms; the loop rechecks
                    // serial.
                    continue;
                }
                catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is ObjectDisposedException)
                {
                    // The link is broken only while it is still this thread's port, so a newer
                    // port is left open.
                    if (serial == s)
                    {
                        log.Warn($"Port {s.PortName} broke:{ex.Message}");
                        BreakUartConnection();
                    }
                    break;
                }
                // A copy of the n bytes is taken, because buf is reused by the next read.
                var data = buf.Take(n).ToArray();
                try
                {
                    // Consumer exceptions are logged and do not stop reading.
                    OnDataReceived?.Invoke(data);
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }
                stat.RxCnt += data.Length;
            }
        }

        private void BreakUartConnection()
        {
            var s = serial;
            // Clearing serial first makes ReadLoop exit at its next check.
            serial = null;
            // The read thread leaves within its read timeout; closing the port under it lets Mono
            // read a reused file handle, such as the next port's.
            if (reader != Thread.CurrentThread)
                reader?.Join();
            try
            {
                s?.Close();
                s?.Dispose();
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
    }
}
