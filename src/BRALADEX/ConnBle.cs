/*
 * Connects to a BLE device by address, sends it byte data and passes received data on, keeping the
 * command layer's handlers up to date. Connect calls ConnectGatt to find a fixed service with one
 * write characteristic and one notify characteristic. It subscribes to notifications and then
 * verifies the link by sending a device-info command and waiting for the device's verify state to
 * change. Outgoing data goes from SendData through the CommandSender, which calls back into Tx; Tx
 * splits the data into chunks that fit the MTU. Incoming notifications go to OnDataReceived, which
 * is the picker's handler unless replaced, and byte counts for both directions are kept in stat.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BRALADEX.Library.Extension;
using BRALADEX.Library.Helper;
using Windows.Storage.Streams;
using static BRALADEX.Library.Helper.AsyncHelper;

namespace BRALADEX
{
    internal class ConnBle : IConn
    {
        public bool Sending => sender.Sending;
        /// <summary>
        /// True only once a device has been stored by a successful ConnectGatt and the platform
        /// still reports it connected; BreakBleConnection nulls ble, so this is false after a
        /// disconnect.
        /// </summary>
        public bool Connected => ble != null && ble.ConnectionStatus == Windows.Devices.Bluetooth.BluetoothConnectionStatus.Connected;
        private readonly Device _device = new Device();
        public Device Device => _device;
        public CommandPicker Picker => picker;
        public CommandSender Sender => sender;
        public ConnHelper Helper => helper;
        public LinkWay Way => LinkWay.BLE;

        private readonly ConnStat stat = new ConnStat();
        public ConnStat Stat => stat;

        private ConnHelper helper;
        private readonly log4net.ILog log = Library.Helper.LogHelper.GetLogger("ConnBle");
        private Action<byte[]> OnDataReceived;
        private Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic tx;
        private Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic rx;

        /// <summary>
        /// Starts at the BLE default of 23 and is overwritten with the session's MaxPduSize on
        /// every ConnectGatt call, including failed ones.
        /// </summary>
        private int max_mtu = 23;
        private readonly DataWriter writer = new DataWriter();
        private Windows.Devices.Bluetooth.BluetoothLEDevice ble;
        private CommandSender sender;
        private CommandPicker picker;
        private CommandResolver resolver;

        /// <summary>
        /// Set only by Configure and used as the target of every Connect attempt, so Configure must
        /// be called first.
        /// </summary>
        private ulong para_address = 0;

        /// <summary>
        /// Static, so the send throttle and its pending data are shared by every ConnBle instance.
        /// </summary>
        private static Task taskLimit = null;
        private static byte[] sendCommandLimitedData = null;

        public ConnBle()
        {
            // The sender is given Tx as its output, so every send path ends in Tx; the picker must
            // exist before RestoreOnDataReceived, which binds incoming data to it.
            sender = new CommandSender(Tx);
            resolver = new CommandResolver(_device);
            picker = new CommandPicker(resolver.ResolveCommand);
            helper = new ConnHelper(this);
            RestoreOnDataReceived();
        }
        public void Configure(params object[] param)
        {
            // param[0] must be a boxed ulong; any other boxed type makes the unboxing cast throw
            // InvalidCastException.
            para_address = (ulong)param[0];
        }
        /// <summary>
        /// 依据设定连接ｂｌｅ设备，并且验证连接的有效性
        /// </summary>
        /// <param name="try_times">尝试的次数</param>
        /// <returns></returns>
        public async Task<(bool, string)> Connect(int try_times = 1)
        {
            (bool, string) res = (false, "");
            // A try_times of zero or less skips the loop and returns (false, ""). With 3, up to
            // three attempts run, each failure followed by a 900 ms pause, including the last.
            while (try_times > 0)
            {
                log.Info($"Connect device with BLE...");
                res = await ConnectBleAndVerify(para_address);
                if (res.Item1)
                {
                    log.Info($"Connect device success!");
                    break;
                }
                else
                {
                    log.Info($"Connect device failed:{res.Item2}");
                    await Task.Delay(900);//一般1S之后可再次尝试连接
                    try_times--;
                }
            }
            return res;
        }

        /// <summary>
        /// 依据ｇａｔｔ连接的进度，验证连接的有效性
        /// </summary>
        /// <param name="address">设备的地址</param>
        /// <returns>验证的结果</returns>
        private async Task<(bool, string)> ConnectBleAndVerify(ulong address)
        {
            //先进行连接的断链
            BreakBleConnection();
            var gatt_res = await ConnectGatt(address);//根据地址进行连接
            if (!gatt_res.Item1)
            {
                return (false, "Connect to ble failed.");
            }
            else
            {
                //将查找打的通道放入这里
                tx = gatt_res.Item3;
                rx = gatt_res.Item4;
                ble = gatt_res.Item2;
                //订阅事件
                rx.ValueChanged += Rx_ValueChanged;
                //已经弄到特征了，开始验证
                var update = Device.verify.update;
                // The picker records bytes from here to RecordStop, so a failed check can report
                // what arrived; the snapshot of update is taken before sending, so only a change
                // after the send counts as the device's answer.
                picker.RecordRestart();
                SendData(Commands.GetDeviceInfoLegency);
                //轮询1S
                var verify_res = await WaitToTrue(() => Device.verify.update != update, 1000, 100);

                var res = picker.RecordStop();

                if (!verify_res)//没有找到
                {
                    // The characteristics were already stored and subscribed, so a failed check
                    // must tear them down again before the next attempt.
                    BreakBleConnection();
                    if (res.Count == 0)
                    {
                        return (false, "No data response.");
                    }
                    else
                    {
                        // An empty recording means the device was silent; otherwise the raw bytes
                        // are logged in hex to show what came back.
                        return (false, $"Wrong data response:{res.ToArray().ToString(Disp.Hex, " ")}");
                    }
                }
                return (true, "Connect to device success.");
            }
        }

        /// <summary>
        /// 连断开连接
        /// </summary>
        public void BreakConnection()
        {
            BreakBleConnection();
        }
        public void ReplaceOnDataReceived(Action<byte[]> action)
        {
            OnDataReceived = action;
        }
        public void RestoreOnDataReceived()
        {
            OnDataReceived = picker.ProcessNewData;
        }
        /// <summary>
        /// Hands the data to the CommandSender, which in turn calls Tx; the result is always (true,
        /// "OK") and does not report delivery.
        /// </summary>
        public (bool, string) SendData(byte[] data, CommandSender.Type type = CommandSender.Type.Command)
        {
            sender.SendData(data, type);
            return (true, "OK");
        }

        /// <summary>
        /// 这个是给蓝牙的状态查询用的！限制过快的发送频率
        /// </summary>
        /// <param name="data"></param>
        public void SendDataWithFreqLimit(byte[] data)
        {
            sendCommandLimitedData = data;
            // While a delayed send is pending, a new call only replaces the stored data. Three
            // calls within 200 ms therefore produce one send, carrying the third call's bytes.
            if (taskLimit == null || taskLimit.Status == TaskStatus.RanToCompletion)
            {
                taskLimit = new Task(() =>
                {
                    Thread.Sleep(200);//防止短时间多次发送，导致设备繁忙
                    SendData(sendCommandLimitedData);
                });
                taskLimit.Start();
            }
        }


        private void Tx(byte[] data)
        {
            // Callers send from several threads through the one writer, so each send goes out whole.
            lock (writer)
            try
            {
                // max_mtu - 3 is the payload left after the 3-byte ATT write header, 20 bytes at
                // the default MTU of 23. Data shorter than that goes in one write.
                if (data.Length < max_mtu - 3)
                {
                    //数据正常长度
                    TxLowLevel(data);
                }
                else
                {
                    int p = 0;
                    while (p < data.Length)
                    {
                        // Example with MTU 23 and 45 bytes: chunks of 20, 20 and 5 are written in
                        // order. Exactly 20 bytes also lands here and goes out as one chunk.
                        int l = Math.Min(max_mtu - 3, data.Length - p);
                        var d = data.Skip(p).Take(l).ToArray();
                        TxLowLevel(d);
                        p += l;
                    }
                }
                // Counted only after every chunk has been handed off; an exception skips the count
                // and is discarded by the empty catch.
                stat.TxCnt += data.Length;
            }
            catch { }

        }
        private void TxLowLevel(byte[] data)
        {
            writer.WriteBytes(data);
            // DetachBuffer takes the bytes just written and leaves the writer empty for the next
            // chunk. If tx is null, the bytes are detached and dropped.
            tx?.WriteValueAsync(writer.DetachBuffer(), Windows.Devices.Bluetooth.GenericAttributeProfile.GattWriteOption.WriteWithoutResponse);
        }

        private void Rx_ValueChanged(Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic sender, Windows.Devices.Bluetooth.GenericAttributeProfile.GattValueChangedEventArgs args)
        {
            // Copies the notification buffer into a fresh array, so the handler owns its data.
            var data = new byte[args.CharacteristicValue.Length];
            DataReader.FromBuffer(args.CharacteristicValue).ReadBytes(data);
            OnDataReceived?.Invoke(data);
            stat.RxCnt += data.Length;
        }

        private void BreakBleConnection()
        {
            try
            {
                // Disposing the notify characteristic's service and the device releases the GATT
                // link. Each field is nulled afterward, so Connected and TxLowLevel see no device.
                this.rx?.Service?.Dispose();
                this.ble?.Dispose();
                this.rx = null;
                this.tx = null;
                this.ble = null;
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// BLE连接GATT服务
        /// </summary>
        /// <param name="address">设备地址</param>
        /// <returns>是否连接成功</returns>
        private async Task<(bool, Windows.Devices.Bluetooth.BluetoothLEDevice, Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic, Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic)> ConnectGatt(ulong address)
        {
            Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic writingCharacteristic, notifyingCharacteristic;
            writingCharacteristic = null;
            notifyingCharacteristic = null;
            log.Info($"准备连接到BLE设备地址:{address}");
            string serviceUuid = "0000FFE5-0000-1000-8000-00805F9B34FB";//这是BLE设备的服务ID，固定的
            string writeUuid = "0000FFE9-0000-1000-8000-00805F9B34FB";//这是BLE用于写入的特征ID，固定的
            string notifyUuid = "0000FFEA-0000-1000-8000-00805F9B34FB";//这是BLE用于通知的特征ID，固定的
            // Resolves to null when no device can be reached at the address, which the check below
            // turns into a plain failure.
            Windows.Devices.Bluetooth.BluetoothLEDevice bluetoothLeDevice = await Windows.Devices.Bluetooth.BluetoothLEDevice.FromBluetoothAddressAsync(address);
            // No device answers at this address.
            if (bluetoothLeDevice == null)
            {
                return (false, null, null, null);
            }
            Windows.Devices.Bluetooth.GenericAttributeProfile.GattSession gattSession = await Windows.Devices.Bluetooth.GenericAttributeProfile.GattSession.FromDeviceIdAsync(bluetoothLeDevice.BluetoothDeviceId);
            var gattServicesResult = await bluetoothLeDevice.GetGattServicesAsync();
            if (gattServicesResult.Status == Windows.Devices.Bluetooth.GenericAttributeProfile.GattCommunicationStatus.Success)
            {
                var services = gattServicesResult.Services;
                log.Info($"发现服务成功,共计发现服务:{services.Count}个");
                foreach (Windows.Devices.Bluetooth.GenericAttributeProfile.GattDeviceService s in services)
                {
                    log.Info($"服务:{s.Uuid.ToString()}");
                    // Guid strings are lowercase, so the fixed UUIDs are lowered before comparing.
                    if (s.Uuid.ToString() == serviceUuid.ToLower())
                    {
                        log.Info($"发现目标服务，准备发现目标服务的特征...");
                        var gattCharacteristicsResult = await s.GetCharacteristicsAsync();
                        if (gattCharacteristicsResult.Status == Windows.Devices.Bluetooth.GenericAttributeProfile.GattCommunicationStatus.Success)
                        {
                            var characteristics = gattCharacteristicsResult.Characteristics;
                            log.Info("发现特征数量：" + characteristics.Count.ToString());
                            foreach (Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic c in characteristics)
                            {
                                log.Info($"特征:{c.Uuid.ToString()}");
                                if (c.Uuid.ToString() == writeUuid.ToLower())
                                {
                                    writingCharacteristic = c;
                                    log.Info($"取到了目标写通道");
                                }

                                if (c.Uuid.ToString() == notifyUuid.ToLower())
                                {
                                    log.Info($"发现了目标通知特征，正在设置notification...");
                                    //打开Notification函数
                                    if (await c.WriteClientCharacteristicConfigurationDescriptorAsync(Windows.Devices.Bluetooth.GenericAttributeProfile.GattClientCharacteristicConfigurationDescriptorValue.Notify) == Windows.Devices.Bluetooth.GenericAttributeProfile.GattCommunicationStatus.Success)
                                    {
                                        log.Info($"设置notification成功！");
                                        notifyingCharacteristic = c;
                                    }
                                }
                            }
                        }
                        // The search stops at the first matching service, even if its
                        // characteristics could not be read.
                        break;
                    }
                }
            }
            // Read whether or not the characteristics were found, so max_mtu always reflects the
            // most recent session.
            max_mtu = gattSession.MaxPduSize;
            log.Info($"蓝牙 MTU = {max_mtu}");
            Console.WriteLine($"蓝牙 MTU = {max_mtu}");
            // Both characteristics are needed. On failure the caller does not store the device, so
            // it is released here with its session.
            if (writingCharacteristic == null || notifyingCharacteristic == null)
            {
                gattSession.Dispose();
                bluetoothLeDevice.Dispose();
                return (false, bluetoothLeDevice, writingCharacteristic, notifyingCharacteristic);
            }
            return (true, bluetoothLeDevice, writingCharacteristic, notifyingCharacteristic);
        }
    }
}
