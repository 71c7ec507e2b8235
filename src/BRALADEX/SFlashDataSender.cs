/*
 * Uploads a binary to the device's SFlash: it requests an erase, waits for the device's erase
 * status counter to change, then streams prebuilt write commands while tracking the receive
 * progress the device reports into G.Conn.Device.braladexWriteFlashStatus. Sending runs as a
 * sliding window of at most 100 packets past the device's current packet, which the code derives
 * as prog_now / 256. A waiting dialog shows progress and speed, and its cancel button sets the
 * abort flag checked on each pass. Disconnects, stalled acknowledgements and long silences lead to
 * reconnecting, flushing the device command queue and resending from the device's reported
 * position.
 */
using System;
using System.Threading.Tasks;
using Library.Helper;
using Library.View;
using log4net;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using BRALADEX.Device;

namespace BRALADEX
{
    class SFlashDataSender
    {
        ILog log = LogHelper.GetLogger("SFlashDataSender");
        /// <summary>
        /// Set only by the waiting dialog's cancel callback and read at the top of each send pass.
        /// </summary>
        private bool abort;
        public void SFlashDataBuilder()
        {
        }
        /// <summary>
        /// Returns (true, "OK") when the device reports all bytes received and (true, "User
        /// Cancel") when cancelled. It returns (false, reason) on an erase timeout, a nonzero erase
        /// result or a detected reboot.
        /// </summary>
        public async Task<(bool, string)> Start(byte[] sFlashBin, RectangleF rect, int flag, bool insertQueryInData)
        {
            // 擦除区域
            int eraseBegin = G.Conn.Device.braladexWriteFlashStatus.erase.update;
            G.Conn.SendData(Commands.BraladexFlashErase(1, 1, 1, (byte)flag, sFlashBin.Length, rect, 80), CommandSender.Type.Command);
            log.Info("本次任务大小:" + FileHelper.GetFileSizeFriendlyName(sFlashBin.Length) + "，请求擦除SFlash");

            // 如果大于4k，保留足够的时间
            int eraseTimeout = sFlashBin.Length / 4096 * 100 + 10000;
            // 显示等待窗口
            FormWaiting wait = new FormWaiting(400, 200, true, true, () =>
            {
                abort = true;
            });
            wait.BeginShowDialog();

            if (!await AsyncHelper.WaitToTrue(() => eraseBegin != G.Conn.Device.braladexWriteFlashStatus.erase.update, eraseTimeout, 100))
            {
                wait.Close();
                log.Info("等待擦除SFlash响应超时");
                return (false, "Erase flash time out");
            }
            else if (G.Conn.Device.braladexWriteFlashStatus.erase.result != 0)
            {
                wait.Close();
                log.Info($"设备忙，错误代码：{G.Conn.Device.braladexWriteFlashStatus.erase.result}");
                return (false, $"Device is busy, result code:{G.Conn.Device.braladexWriteFlashStatus.erase.result}");
            }
            else
            {
                log.Info("擦除成功，正在发送数据...");
                int bufferLength = 100;
                int send_from = 0;
                int send_end = send_from + bufferLength;
                int lastProg = 0;
                DateTime startTime = DateTime.Now;
                DateTime lastUpdateUiTime = DateTime.Now;
                // Refreshes the device's receive progress before the loop reads it; the result is
                // not checked here.
                await G.Conn.Helper.ReadSflashRecvProg();
                var commandsList = Commands.CreatWriteSFlashCommands(sFlashBin, 0, false);
                while (true)
                {
                    var recv_error = false; // 是否发现接收不畅
                    // The 1 ms delay yields on every pass so the loop does not spin while it waits
                    // for progress updates.
                    await Task.Delay(1);
                    if (abort)
                    {
                        wait.Close();
                        G.Conn.Sender?.CancelImageData();
                        G.Conn.SendData(Commands.CmdIdle, CommandSender.Type.Command);
                        log.Info("用户取消发送");
                        return (true, "User Cancel");
                    }

                    // If reconnecting fails, the loop waits a second and tries again, still
                    // checking abort on each pass; a successful reconnect forces the recovery path
                    // below.
                    if (!G.Conn.Connected)
                    {
                        log.Warn("检测到连接断开，正在重新连接");
                        wait.SetMessage("Connection is break, reconnecting...");
                        (bool error, string reason) = await G.Conn.Connect(1);
                        log.Info($"重连结果:{(error, reason)}");

                        if (G.Conn.Connected) // 如果重新连接成功
                        {
                            log.Info("已经从断开的连接中恢复");
                            recv_error = true;
                        }
                        else
                        {
                            await Task.Delay(1000);
                            continue;
                        }

                    }

                    var recv = G.Conn.Device.braladexWriteFlashStatus.recv;

                    // A zero total is taken as a sign that the device has restarted, and it ends
                    // the upload.
                    if (recv.prog_count == 0)
                    {
                        log.Warn("设备已经重启，取消发送");
                        wait.Close();
                        return (false, "device reboot");
                    }

                    if (recv.command_update_but_device_recv_not_update_count >= 5)
                    {
                        log.Warn($"检测到接收错误，预计回退 {recv.prog_now / 256 - send_from} 包");
                        recv_error = true;
                    }

                    if ((DateTime.Now - recv.lastUpdateTime).TotalMilliseconds > 8000) // 8s
                    {
                        log.Error($"设备长时间失去响应，预计回退 {recv.prog_now / 256 - send_from} 包");
                        recv_error = true;
                    }

                    // If flushing the command queue fails, the connection is broken and the loop
                    // starts over. Otherwise progress is reread and send_from rewinds to the
                    // device's packet so that later packets are resent, and the stall counters are
                    // reset so the same stall does not trigger again at once.
                    if (recv_error)
                    {
                        // 冲洗缓存队列，测试通信命令
                        (bool result, string reason) res = await G.Conn.Helper.FlushDeviceCommandQueue();

                        if (!res.result) // 依然保持不畅
                        {
                            log.Warn("尝试冲洗命令队列失败，决定断开后重新连接");
                            G.Conn.BreakConnection();
                            continue;
                        }
                        else // 命令通道已经重新打开
                        {
                            log.Info("命令通道畅通，测试结果:" + res.reason);
                            // 重新请求设备现在的接收进度
                            res = await G.Conn.Helper.ReadSflashRecvProg();
                            log.Info($"读取设备现在接收进度结果：{res}");
                            //回退整包发送

                            send_from = recv.prog_now / 256;
                            log.Info($"从包 {send_end} 重新发送");
                            recv.command_update_but_device_recv_not_update_count = 0;
                            recv.lastUpdateTime = DateTime.Now;

                        }
                    }


                    // The window end follows the device: with prog_now at 51200, packet 200 is
                    // current and send_end becomes 300, then it is clamped to the command count
                    // and to 100 packets past send_from.
                    if (recv.prog_now / 256 + bufferLength != send_end)
                    {
                        send_end = recv.prog_now / 256 + bufferLength;
                    }

                    if (send_end > commandsList.Count)
                    {
                        send_end = commandsList.Count;
                    }

                    if (send_end - send_from > bufferLength)
                    {
                        log.Info($"计划写缓冲太多，已截断，只放入 {bufferLength}");
                        send_end = send_from + bufferLength;
                    }


                    if (send_end > send_from)
                    {
                        for (int i = send_from; i < send_end; ++i)
                        {
                            G.Conn.SendData(commandsList[i], CommandSender.Type.ImageData);
                            // A progress read is queued after every fifth packet and after the
                            // last one, so the device keeps reporting how much it has received.
                            if (i % 5 == 0 || i == commandsList.Count - 1) // 增加检测，每5包请求一次进度或者最后一包刷新一次进度
                            {
                                G.Conn.SendData(Commands.BraladexReadFlashSendProg(50), CommandSender.Type.ImageData);
                            }
                        }

                        send_from = send_end;
                    }

                    // The 100L makes the percentage multiply in long, so large byte counts do not
                    // overflow int.
                    wait.SetProgress((int)(recv.prog_now * 100L / recv.prog_count));

                    if ((DateTime.Now - lastUpdateUiTime).TotalMilliseconds > 1000)
                    {
                        // Speed is the bytes gained since the last update divided by the elapsed
                        // seconds; 51200 bytes in 1.024 s shows as 50000 per second before
                        // formatting.
                        var count = (double)(recv.prog_now - lastProg);
                        var d = count / (DateTime.Now - lastUpdateUiTime).TotalSeconds;
                        var speedString = "Send Speed: " + FileHelper.GetFileSizeFriendlyName(d) + "/s";
                        wait.SetMessage(speedString);
                        lastUpdateUiTime = DateTime.Now;
                        lastProg = recv.prog_now;
                        log.Info(speedString);
                    }

                    if (recv.prog_now == recv.prog_count)
                    {
                        break;
                    }
                }

                var resultCount = (double)G.Conn.Device.braladexWriteFlashStatus.recv.prog_count;
                // startTime is taken after the erase, so the average covers only the data
                // transfer.
                var resultD = resultCount / (DateTime.Now - startTime).TotalSeconds;
                log.Info(string.Format("发送成功，耗时{0:0.0}s 平均速度：{1}/s", (DateTime.Now - startTime).TotalSeconds, FileHelper.GetFileSizeFriendlyName(resultD)));
                wait.Close();
                return (true, "OK");
            }

        }
    }
}
