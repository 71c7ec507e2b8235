/*
 * Relays bytes both ways between a virtual serial port and the device link held in G.Conn. In
 * plain mode, port bytes go straight to the link and device bytes are written straight to the
 * port. In reliable mode, port bytes queue in ringTxDev, and TxToDev sends them in frames stamped
 * with the running write offset wCheck. Device frames are accepted only when their offset matches
 * rCheck, then queue in ringTxVsp for TxToVsp to write to the port. TxToDev also polls device
 * status, rewinds or requests resends on offset mismatch, reconnects a dropped link, and restarts
 * or stops the worker.
 */
using Library.Extension;
using Library.Helper;
using log4net;
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace BRALADEX
{
	public class GrblCommWorker
	{
		private ILog log = LogHelper.GetLogger("GrblComm");


		/// <summary>
		/// Counters and labels read from outside while the worker runs; TxCnt counts bytes taken
		/// from the port and RxCnt bytes written to it.
		/// </summary>
		public class WorkerStat
		{
			public bool Running;

			public long TxCnt;
			public long RxCnt;
			public int wCheckNotMatch;
			public int rCheckNotMatch;
			public int ConnBreakTimes;
			public int TryReconnectTimes;

			public string ExitMessage;

			public string ErrorLabel;
			public string WarningLabel = "";
		}

		public bool RequestWriteError;
		public bool RequestReadError;
		private bool debug = true;
		private bool requestStop;

		/// <summary>
		/// Running byte offsets of accepted device data (rCheck) and of data sent to the device
		/// (wCheck); as ushort they wrap at 65536, and reliable mode seeds them from the device
		/// status.
		/// </summary>
		private ushort rCheck;
		private ushort wCheck;

		System.Threading.Tasks.Task taskTxDev;
		System.Threading.Tasks.Task taskTxVsp;

		/// <summary>
		/// Each ring holds 50 KiB; ringTxDev feeds TxToDev and ringTxVsp feeds TxToVsp.
		/// </summary>
		Library.Types.Ring ringTxDev;
		Library.Types.Ring ringTxVsp;

		private bool software_rx_error;
		private DateTime lastTxTime;
		private DateTime lastRxTime;

		private SerialPort vsp;
		private bool reliableMode;
		public WorkerStat Stat = new WorkerStat();

		/// <summary>
		/// Each event wakes its loop as soon as data is queued; both loops also wake every 100 ms
		/// without it.
		/// </summary>
		private AutoResetEvent AeTxDev = new AutoResetEvent(false);
		private AutoResetEvent AeTxVsp = new AutoResetEvent(false);

		public GrblCommWorker()
		{
			ringTxDev = new Library.Types.Ring(1024 * 50);
			ringTxVsp = new Library.Types.Ring(1024 * 50);
		}

		/// <summary>
		/// Returns (ok, message). In reliable mode it first switches the device into this mode with
		/// the current link way, and fails if no status update arrives.
		/// </summary>
		public async Task<(bool, string)> Start(bool reliableMode, SerialPort vsp)
		{
			this.requestStop = false;
			this.Stat.ExitMessage = null;
			this.vsp = vsp;
			this.reliableMode = reliableMode;
			this.Stat.Running = true;

			if (reliableMode)
			{
				G.Conn.SendData(Commands.GrblCommExSetStatus((byte)G.Conn.Way), CommandSender.Type.Command);
				if (!await G.Conn.Helper.ReadGrblCommStatus())
				{
					await this.Stop();
					return (false, "ReadGrblCommStatus not update");
				}
				else
				{
					this.wCheck = G.Conn.Device.grblCommEx.commStatus.wCheck;
					this.rCheck = G.Conn.Device.grblCommEx.commStatus.rCheck;
					Console.WriteLine($"成功启动，wCheck:{wCheck}  rCheck:{rCheck}");
				}

				G.Conn.Device.grblCommEx.OnDeviceDataReceived += OnDeviceDataReceived;

				this.taskTxDev = System.Threading.Tasks.Task.Run(TxToDev);
				this.taskTxVsp = new System.Threading.Tasks.Task(TxToVsp);
				this.taskTxVsp.Start();
			}

			// Runs in both modes; on failure Stop undoes whatever was already set up.
			var (ok, msg) = await G.Conn.Helper.SwitchAppWise((int)Device.AppIndex.GRBL);
			if (!ok)
			{
				await this.Stop();
				return (false, "Error - 4596: " + msg);
			}

			if (!reliableMode)
			{
				// Plain mode swaps the link's receive handler so raw device bytes go to the byte[]
				// overload below.
				G.Conn.ReplaceOnDataReceived(OnDeviceDataReceived);
			}

			this.vsp.DataReceived += this.OnVspDataReceived;
			// Mono never raises DataReceived, so there a loop reads the port until Stop.
			if (Type.GetType("Mono.Runtime") != null)
				Task.Run(() => { while (!this.requestStop) { if (this.vsp.BytesToRead > 0) this.OnVspDataReceived(this.vsp, null); else Thread.Sleep(10); } });

			return (true, "");
		}

		/// <summary>
		/// requestStop is set before the Running check so the loops exit even when cleanup is
		/// skipped; TxToDev is awaited unless it cleared taskTxDev itself.
		/// </summary>
		public async Task Stop()
		{
			this.requestStop = true;
			if (this.Stat.Running)
			{
				if (!this.reliableMode)
				{
					G.Conn.RestoreOnDataReceived();
				}
				else
				{
					G.Conn.SendData(Commands.GrblCommExSetStatus(0), CommandSender.Type.Command);
				}

				this.vsp.DataReceived -= this.OnVspDataReceived;
				G.Conn.Device.grblCommEx.OnDeviceDataReceived -= this.OnDeviceDataReceived;

				if (this.taskTxDev?.IsCompleted == false)
				{
					await this.taskTxDev;
				}
				Console.WriteLine("GRBL通信工作Task已退出...");
				this.Stat.Running = false;

				await Task.Delay(200);
			}
		}

		private void OnVspDataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			byte[] buffer = ((SerialPort)sender).Read();
			if (debug)
			{
				log.Debug($"虚拟串口收到数据，长度{buffer.Length}");
			}

			if (!this.reliableMode)
			{
				G.Conn.SendData(buffer, CommandSender.Type.Command);
			}
			else
			{
				this.ringTxDev.In(buffer);
				this.AeTxDev.Set();
			}

			// Counts bytes accepted from the port, not bytes confirmed by the device.
			this.Stat.TxCnt += buffer.Length;
		}

		private void OnDeviceDataReceived(byte[] data)
		{
			this.vsp.Write(data);
			this.Stat.RxCnt += data.Length;
		}

		private void OnDeviceDataReceived(Device.GrblCommEx.InEvent inEvent)
		{
			// One frame is dropped without advancing rCheck, so the next frame mismatches and the
			// resend path below runs.
			if (RequestReadError)
			{
				RequestReadError = false;
				return;
			};

			// A frame whose start position is not the expected rCheck is discarded. The re-read
			// request in TxToDev then asks the device to resend from rCheck.
			if (inEvent.rCheck != this.rCheck)
			{
				this.software_rx_error = true;
				if (debug)
				{
					log.Error($"蓝牙收到设备的数据，步调不一致，收到{inEvent.rCheck}  期望{this.rCheck}");
				}
				Console.WriteLine($"警告:读步调不一致，收到{inEvent.rCheck}  期望{this.rCheck}");
				return;
			}

			this.software_rx_error = false;
			this.lastRxTime = DateTime.Now;
			// Example: rCheck 100 plus a 40-byte frame gives 140; 65530 plus 10 wraps to 4.
			this.rCheck += (ushort)inEvent.data.Length;
			this.ringTxVsp.In(inEvent.data);
			this.AeTxVsp.Set();
		}

		private void TxToVsp()
		{
			while (!this.requestStop)
			{
				this.AeTxVsp.WaitOne(100);
				if (this.ringTxVsp.Av != 0)
				{
					// Drains everything queued in one write.
					var b = this.ringTxVsp.Out(this.ringTxVsp.Av);
					this.vsp.Write(b);
					this.Stat.RxCnt += b.Length;
				}
			}
		}

		private async Task TxToDev()
		{
			DateTime lastCorrectTxTime = DateTime.Now;
			DateTime lastCorrectRxTime = DateTime.Now;
			DateTime lastRequestStatusTime = DateTime.Now;
			DateTime lastStatusUpdateTime = DateTime.Now;
			int lastUpdate = G.Conn.Device.grblCommEx.commStatus.update;

			while (!this.requestStop)
			{
				AeTxDev.WaitOne(100);

				// Retries every second until the link returns or Stop is requested; ConnBreakTimes
				// counts breaks, TryReconnectTimes counts attempts.
				if (!G.Conn.Connected)
				{
					Stat.ConnBreakTimes++;
					while (!this.requestStop)
					{
						Stat.TryReconnectTimes++;
						Console.WriteLine("正在尝试断线重连...");
						try
						{
							if ((await G.Conn.Connect(1)).Item1)
							{
								Console.WriteLine("=============>成功");
								break;
							}
						}
						catch
						{
							Console.WriteLine("尝试重连设备的时候出现了意外");
						}
						Console.WriteLine("=============>失败");
						Thread.Sleep(1000);
					}
				}

				// Sends frames of at most 256 bytes and stops once fewer than 64 remain, leaving a
				// short tail for the next pass. Example: 300 queued sends 256, then breaks with 44
				// left.
				while (ringTxDev.Av > 0)
				{
					int frameDataLength = Math.Min(256, ringTxDev.Av);
					var frameData = this.ringTxDev.Out(frameDataLength);
					var array = Commands.GrblCommExWrite(frameData, wCheck);
					// Overwrites one random byte of the built frame with a random value, once per
					// request.
					if (RequestWriteError)
					{
						RequestWriteError = false;
						int index = RandomHelper.GenerateRandonNumber(array.Length);
						array[index] = (byte)RandomHelper.GenerateRandonNumber(256);
						Console.WriteLine($"模拟指令发生错误一次，array[{index}]={array[index]}");
					}

					if (debug)
					{
						log.Debug($"把{frameData.Length}字节数据放到缓冲");
					}
					G.Conn.SendData(array, CommandSender.Type.Command);
					// Advances by payload length, the same unit the device reports in its wCheck.
					this.wCheck += (ushort)frameData.Length;
					this.lastTxTime = DateTime.Now;
					if (ringTxDev.Av < 64)
					{
						break;
					}
				}

				bool txError = false;
				bool rxError = false;

				Device.GrblCommEx.Status status = G.Conn.Device.grblCommEx.commStatus;
				// Status is judged only when its update counter has changed, so one reply is not
				// processed twice.
				if (lastUpdate != status.update)//status内容有变化
				{
					lastUpdate = status.update;
					lastStatusUpdateTime = DateTime.Now;
					// A way different from the one set in Start means the device left this mode;
					// the worker stops and starts again.
					if (status.way != (int)G.Conn.Way)
					{
						Stat.ErrorLabel = "Unexpected Exit";
						Stat.WarningLabel = "Device have restarted, check power.";
						await Task.Delay(500);
						// This loop ends here, so Stop must not wait for it.
						this.taskTxDev = null;
						await Stop();
						await Task.Delay(1000);
						await Start(reliableMode, vsp);
						return;
					};
					// A device transmit error ends the worker for good and leaves ExitMessage for
					// the caller.
					if (status.device_tx_error != 0)
					{
						this.Stat.ErrorLabel = $"Error Code:[{status.device_tx_error}]";
						this.Stat.ExitMessage = $"Error happened, Code:[{status.device_tx_error}], try restart your device.";
						this.taskTxDev = null;
						await this.Stop();
						return;
					}
					// A device receive error is handled as a write error, so the unconfirmed data
					// is sent again.
					if (status.device_rx_error != 0)
					{
						txError = true;
						if (debug)
						{
							log.Error("设备的 RX 步调不一致");
						}
					}
					// An offset gap is normal while data is in flight, so it only counts after 5 s
					// without sending.
					if (status.wCheck != this.wCheck)
					{
						if ((DateTime.Now - this.lastTxTime).TotalMilliseconds > 5000)
						{
							txError = true;
							if (debug)
							{
								log.Error("罕见错误：写步调不一致 并且 5秒没有发送数据了");
							}
						}
					}
					if (status.rCheck != this.rCheck)
					{
						if ((DateTime.Now - this.lastRxTime).TotalMilliseconds > 5000)
						{
							rxError = true;
							if (debug)
							{
								log.Error("罕见错误：读步调不一致 并且 5秒没有收到消息了");
							}
						}
					}
				}
				else //status内容没有变化
				{
					// Only sets a warning; the worker keeps running.
					if ((DateTime.Now - lastStatusUpdateTime).TotalMilliseconds > 5000)
					{
						Stat.WarningLabel = $"Device Not Response for {(DateTime.Now - lastStatusUpdateTime).TotalSeconds:0.0} seconds";
					}
				}

				if (txError)
				{
					// At most once per 3 s. step is wCheck minus the device offset, modulo 65536:
					// software 10, device 65530 gives -65520 + 65536 = 16, so 16 bytes go back
					// into the ring.
					if ((DateTime.Now - lastCorrectTxTime).TotalMilliseconds > 3000)
					{
						lastCorrectTxTime = DateTime.Now;
						int step = this.wCheck - status.wCheck;
						if (step < 0)
						{
							step += 65536;
						}
						Console.WriteLine($"处理写错误，软件:{wCheck} 设备:{status.wCheck} 回退{step}");
						if (debug)
						{
							log.Error($"处理写错误，软件:{wCheck} 设备:{status.wCheck} 回退{step}");
						}
						if (step != 0)
						{
							await G.Conn.Sender.CancelImageData();
							this.Stat.wCheckNotMatch++;
							this.wCheck -= (ushort)step;
							this.ringTxDev.Reverse(step);
						}
					}
				}

				// Set by the frame handler on a mismatch and cleared by the next matching frame.
				if (this.software_rx_error)
				{
					rxError = true;
				}

				if (rxError)
				{
					if ((DateTime.Now - lastCorrectRxTime).TotalMilliseconds > 3000)
					{
						lastCorrectRxTime = DateTime.Now;
						Console.WriteLine($"处理读错误，请求从{rCheck}开始读取");
						if (debug)
						{
							log.Error($"处理读错误，请求从{rCheck}开始读取");
						}
						// Asks the device to resend from rCheck, at most once per 3 s.
						G.Conn.SendData(Commands.GrblCommExReadFrom(rCheck), CommandSender.Type.Command);
						this.Stat.rCheckNotMatch++;
					}
				}

				// Requests status at most every 100 ms; the replies update commStatus, which is
				// read above.
				if ((DateTime.Now - lastRequestStatusTime).TotalMilliseconds > 100)
				{
					lastRequestStatusTime = DateTime.Now;
					G.Conn.SendData(Commands.GrblCommExGetStatus(), CommandSender.Type.Command);
				}
			}
		}
	}
}
