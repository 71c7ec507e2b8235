/*
 * Flashes firmware images onto a connected device over an IConn and reports each step as text
 * through a progress callback that also writes to the log. The batch Start updates the system,
 * BRALADEX and GRBL images in that order and stops at the first failure. After the system image it
 * reconnects before going on. Each image goes through Start(Firmware), which fetches and
 * CRC-checks the bin, and then StartFlashProgress, which erases, streams write packets and asks
 * the device to register the app. Device replies are read from the device's systemUpdateResult by
 * watching its update counters.
 */
using Library.Helper;
using Library.Types;
using System;
using System.Linq;
using System.Threading.Tasks;
using static BRALADEX.Device;

namespace BRALADEX
{
	internal class FirmwareUpdater
	{

		private log4net.ILog log = LogHelper.GetLogger("FW-Updater");

		public string core_ver = "v1.1.5";

		IConn conn;
		SystemUpdateResult result;
		Action<string>? OnProgressChange;

		public FirmwareUpdater(IConn conn, Action<string>? OnProgressChange = null)
		{
			this.conn = conn;
			// This keeps a reference to the device's own systemUpdateResult object, so the erase
			// and set-app results read later are whatever the device object has stored there.
			this.result = conn.Device.systemUpdateResult;

			// The log writer is added first, so every progress message is logged even when the
			// caller passes no handler.
			this.OnProgressChange += WriteInfoLog;
			this.OnProgressChange += OnProgressChange;
		}

		void WriteInfoLog(string s)
		{
			// Newlines are stripped and lone "=" progress marks are dropped, so the log gets one
			// line per message and not a row of bars.
			s = s.Replace("\n", "");
			if (s != "=")
				log.Info(s);
		}

		/// <summary>
		/// 更新固件
		/// </summary>
		/// <param name="fw"></param>
		/// <param name="erase"></param>
		/// <returns></returns>
		public async Task<(bool, string)> Start(Firmware? fwSYS, Firmware? fwBRALADEX, Firmware? fwGRBL, bool erase = true, bool reboot = false)
		{
			OnProgressChange?.Invoke($"Updater Core Version:{core_ver}\n");
			OnProgressChange?.Invoke($"Update task:{fwSYS?.fw_type} {fwBRALADEX?.fw_type} {fwGRBL?.fw_type}\n");

			if (fwSYS != null)
			{
				var resu = await Start(fwSYS, erase);
				if (!resu.Item1)
				{
					OnProgressChange?.Invoke($"Update system failed!\n");
					return resu;
				}

				// Only an exact ConnUart type takes this path, and it finds the device again by
				// scanning ports. Other links just wait 10 seconds.
				if (conn.GetType() == typeof(ConnUart))
				{
					var try_time = 1;
					while (try_time <= 3) // 3 times try
					{
						OnProgressChange?.Invoke($"Please wait...\n");
						// The wait grows with each try: 5, 10 and 15 seconds for tries 1 to 3.
						await Task.Delay(5000 * try_time);
						OnProgressChange?.Invoke($"Try connect device ({try_time})\n");

						// 尝试在所有端口连接
						(bool, string) conn_resu = (false, "--");
						var ports = USBHelper.GetBraladexDevicePort();
						foreach (var port in ports)
						{
							// Each scanned port is tried in turn. conn_resu keeps the last result,
							// so the failure message shown comes from the last port tried.
							conn.Configure(port);
							conn_resu = await conn.Connect(10);
							if (conn_resu.Item1)
							{
								log.Info($"成功连接到设备在{port}");
								break;
							}
							else
							{
								log.Warn($"未能在{port}上连接到设备，信息：{conn_resu.Item2}");
							}
						}

						// 连接成功
						if (conn_resu.Item1)
							break;

						OnProgressChange?.Invoke($"Connect device faild, msg:{conn_resu.Item2}\n");

						// No connect follows the last try, so it asks for no replug.
						if (try_time == 3)
							break;

						// 弹窗提示用户插拔USB
						// 提示用户拔掉USB
						var wait = new Library.View.FormWaiting();
						wait.SetTitle("Do This");
						wait.SetMessage("Please plug out USB cable then plug in.\n");
						wait.BeginShowDialog();

						OnProgressChange?.Invoke($"Wait user plug out USB...\n");

						// 等待USB拔出
						while (USBHelper.GetBraladexDeviceCount() != 0)
						{
							await Task.Delay(500);
						}

						OnProgressChange?.Invoke($"Detected USB plug out.\n");
						OnProgressChange?.Invoke($"Wait user plug in USB...\n");

						// 等待USB插入
						while (USBHelper.GetBraladexDeviceCount() == 0)
						{
							await Task.Delay(500);
						}

						OnProgressChange?.Invoke($"Detected USB plug in.\n");

						wait.BeginClose();

						await Task.Delay(3000);

						try_time++;
					}


					// The loop ends either on a successful connect or after the third failed try,
					// and this checks the connection state itself rather than conn_resu.
					if (!conn.Connected)
					{
						return (false, "Connect device faild with 3 times try.\n");
					}
					else
					{
						OnProgressChange?.Invoke($"Connect device success.\n");
					}
				}
				else
				{
					await Task.Delay(10000);
				}
			}

			if (fwBRALADEX != null)
			{
				var resu = await Start(fwBRALADEX, erase);
				if (!resu.Item1)
				{
					OnProgressChange?.Invoke($"Update BRALADEX failed!\n");
					return resu;
				}
			}

			if (fwGRBL != null)
			{
				var resu = await Start(fwGRBL, erase);
				if (!resu.Item1)
				{
					OnProgressChange?.Invoke($"Update GRBL failed!\n");
					return resu;
				}
			}


			if (reboot)
			{
				// windows 7 can't sent offline command
				// I don't know why!!!

				if (Environment.OSVersion.Version.Major >= 10)
				{
					OnProgressChange?.Invoke($"Rebooting...\n");
					conn.SendData(Commands.Reboot, CommandSender.Type.Command);
					await Task.Delay(1000);
					var conn_res = await conn.Connect(5);
					await Task.Delay(1500); // avoid reconn set function invalid
					if (!conn_res.Item1)
					{
						OnProgressChange?.Invoke($"Connection break after reboot.\n");
						return (false, $"Connection break after reboot.");
					}
				}
				else
				{
					OnProgressChange?.Invoke($"\nYou are using Windows 7, \nPlease reboot your device once.\n");
				}
			}

			OnProgressChange?.Invoke($"ALL DONE!\n");

			return (true, "Batch update all success");
		}

		/// <summary>
		/// 更新固件
		/// </summary>
		/// <param name="fw"></param>
		/// <param name="erase"></param>
		/// <returns></returns>
		public async Task<(bool, string)> Start(Firmware fw, bool erase = true)
		{
			// 确保有Bin
			if (fw.bin_cache == null)
			{
				OnProgressChange?.Invoke($"Downloading bin file...\n");
				var res = await HttpHelper.DownloadBytesAsync(fw.bin_url);
				if (!res.Item1)
				{
					OnProgressChange?.Invoke($"Downloading bin failed.\n");
					return (false, "Download firmware failed, please check your network connection.");
				}
				// The bin is cached on the Firmware object, so updating the same entry again skips
				// the download. Both failure paths below clear the cache so that the next try
				// downloads it afresh.
				fw.bin_cache = res.Item3;
			}

			OnProgressChange?.Invoke($"Checking bin file...\n");
			if (fw.bin_crc != CheckHelper.CRC32(fw.bin_cache))
			{
				fw.bin_cache = null;
				OnProgressChange?.Invoke($"Check bin crc failed.\n");
				return (false, "Check firmware CRC failed, please try again.");
			}

			OnProgressChange?.Invoke($"Start update {fw.fw_type} {fw.fw_version}...\n");

			// The version ranges passed run from Ver.Min to Ver.Max, so set-app carries the widest
			// possible system and hardware ranges.
			var resu = await StartFlashProgress(
				erase, (byte)fw.fw_id, fw.fw_version,
				fw.bin_flash_addr, fw.bin_cache, fw.bin_check_code,
				Ver.Min, Ver.Max, Ver.Min, Ver.Max);

			if (!resu.Item1)
				fw.bin_cache = null;

			return resu;
		}

		private async Task<(bool, string)> StartFlashProgress(
				bool erase_eeprom, byte appID, Ver binVersion, int addr, byte[] bin, int crc,
				Ver sysMin, Ver sysMax, Ver hwMin, Ver hwMax)
		{
			// 确保在0区操作
			var switchRes = await conn.Helper.SwitchAppWise((int)Device.AppIndex.SYSTEM);
			if (!switchRes.Item1)
				return (false, switchRes.Item2);

			await Task.Delay(500); // 存在0区成功1区导致无连接

			OnProgressChange?.Invoke($"Erase flash...\n");

			// The counter is read before sending, and a reply counts only once the counter
			// changes, so a stale result from an earlier erase is not taken for this one.
			int update = result.eraseResult.update;
			conn.SendData(Commands.EraseFlash(addr, bin.Length), CommandSender.Type.Command);
			if (!await AsyncHelper.WaitToTrue(() => result.eraseResult.update != update, 10000, 100))
			{
				OnProgressChange?.Invoke($"Erase flash timeout.\n");
				return (false, "Erase flash timeout");
			}
			if (result.eraseResult.result != 0)
			{
				OnProgressChange?.Invoke($"Erase flash failed, error code:{result.eraseResult.result}\n");
				return (false, $"Erase flash failed with error code:{result.eraseResult.result}");
			}

			OnProgressChange?.Invoke($"Write flash...\n");

			// 发送全部等待flash
			var commands = Commands.CreatWriteFlashCommands(bin, addr);
			// Every fifth packet, starting with the first, shows a mark and yields. For example,
			// 23 packets give marks at 0, 5, 10, 15 and 20, which is five in all.
			for (int i = 0; i < commands.Count; i++)
			{
				conn.SendData(commands[i], CommandSender.Type.Command);
				if (i % 5 == 0)
				{
					OnProgressChange?.Invoke($"=");
					await Task.Delay(1);
				}
			}
			OnProgressChange?.Invoke($"\n");


			// 等待包发完
			if (conn.Sending)
			{
				OnProgressChange?.Invoke($"Please Wait...\n");
				while (conn.Sending && conn.Connected) // 如果重启导致断连就取消等待
				{
					OnProgressChange?.Invoke($"=");
					await Task.Delay(500);
				}
				OnProgressChange?.Invoke($"\n");
			}

			OnProgressChange?.Invoke($"Verify flash...\n");

			update = result.setAppResult.update;
			// The set-app command carries the image length and check code, and a nonzero result
			// code from it counts as a failed verify.
			conn.SendData(Commands.SetApp(erase_eeprom, appID, binVersion, addr, bin.Length, crc, sysMin, sysMax, hwMin, hwMax), CommandSender.Type.Command);
			if (!await AsyncHelper.WaitToTrue(() => result.setAppResult.update != update, 10000, 100))
			{
				OnProgressChange?.Invoke($"Verify flash timeout.\n");
				return (false, "Verify flash timeout.");
			}
			if (result.setAppResult.result != 0)
			{
				OnProgressChange?.Invoke($"Verify flash failed, error code:{result.setAppResult.result}\n");
				return (false, $"Set app failed with error code:{result.setAppResult.result}");
			}

			OnProgressChange?.Invoke($"SUCCESS!!\n");

			return (true, "flash firmware ok");
		}

	}

	public class ConnStat
	{
		public long TxCnt = 0;
		public long RxCnt = 0;
	}
}
