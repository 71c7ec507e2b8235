/*
 * Downloads a firmware catalogue as JSON, keeps it as a list, and filters that list for a device.
 * GetRemoteFirmwareConfig must succeed first, because it sets the ready flag that the other
 * instance methods check before touching the list. GetMatchedFirmwareList is the shared filter: it
 * sorts entries into system, BRALADEX and GRBL lists by fw_id, and both the update check and the
 * combo box filler build on its result. A firmware matches a device when its model name matches
 * and the device's system and hardware versions fall within inclusive ranges.
 */
using Library.Helper;
using Library.Types;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BRALADEX
{
	public class FirmwareManager
	{
		public bool GetRemoteFirmwareOK = false;

		List<Firmware>? fw_list; // will init when we download list

		// this step need net work
		public async Task<(bool, string)> GetRemoteFirmwareConfig(string config_url)
		{
			// The flag is cleared before the download, so a failed download or parse leaves the
			// class not ready. GetMatchedFirmwareList then returns empty lists even if fw_list
			// still holds an earlier catalogue.
			GetRemoteFirmwareOK = false;
			var res = await Library.Helper.HttpHelper.DownloadStringAsync(config_url);
			if (!res.Item1)
				return (false, "Get firmware config failed\r\nPlease check your network connection");
			try
			{
				var remoteFirmwareConfig = JsonHelper.ParseString<RemoteFirmwareConfigClass>(res.Item3);
				fw_list = remoteFirmwareConfig.ToFirmwareList();
				GetRemoteFirmwareOK = true;
				return (true, "ok");
			}
			catch
			{
				return (false, "Json convert failed, Please try again");
			}
		}

		/// <summary>
		/// The third value is true when any matched firmware in a slot has a higher version than
		/// the app the device reports in that same slot. The first value is false only when no
		/// catalogue is loaded.
		/// </summary>
		public (bool, string, bool) IsThereAnyFirmwareUpdateAvaiableForMe(Device device)
		{
			if (!GetRemoteFirmwareOK)
				return (false, "Config list not init...", false);
			var result = GetMatchedFirmwareList(device);
			var res = false;
			foreach (var i in result.sys_list)
			{
				if (i.fw_version > device.systemAppInfo.apps[(int)Device.AppIndex.SYSTEM].app_version)
					res = true;
			}
			foreach (var i in result.braladex_list)
			{
				if (i.fw_version > device.systemAppInfo.apps[(int)Device.AppIndex.BRALADEX].app_version)
					res = true;
			}
			foreach (var i in result.grbl_list)
			{
				if (i.fw_version > device.systemAppInfo.apps[(int)Device.AppIndex.GRBL].app_version)
					res = true;
			}
			return (true, "ok", res);
		}

		public static bool IsThisFirmwareSuitableForMe(Device device, Firmware fw)
		{
			var res = false;

			var model_name = device.ModelName;
			var sys_ver = device.systemAppInfo.apps[(int)Device.AppIndex.SYSTEM].app_version;
			var hw_ver = device.systemInfo.hw_ver;

			// One matching entry is enough. For example, model "X" with system version 1.2 passes
			// an entry of type "X" with a system range of 1.0 to 2.0 and a hardware range that
			// holds its hw_ver, because all four bounds are inclusive.
			foreach (var md in fw.match_device_list)
			{
				if (md.device_type == model_name)
				{
					var sysMin = new Ver(md.sys_ver_min);
					var sysMax = new Ver(md.sys_ver_max);
					var hwMin = new Ver(md.hw_ver_min);
					var hwMax = new Ver(md.hw_ver_max);
					if (sysMin <= sys_ver && sys_ver <= sysMax && hwMin <= hw_ver && hw_ver <= hwMax)
						res = true;
				}
			}
			return res;
		}

		public (List<Firmware> sys_list, List<Firmware> braladex_list, List<Firmware> grbl_list) GetMatchedFirmwareList(Device? device, bool showDisableFw = false, bool ignoreAllMatch = false)
		{
			List<Firmware> sys_list = new List<Firmware>();
			List<Firmware> braladex_list = new List<Firmware>();
			List<Firmware> grbl_list = new List<Firmware>();
			if (!GetRemoteFirmwareOK)
				return (sys_list, braladex_list, grbl_list);

			foreach (var fw in fw_list) // fw_list have inited
			{
				if (fw == null)
					continue;

				// && binds tighter than ||, so ignoreAllMatch adds every non-null entry regardless
				// of its enable flag or the device. Otherwise a null device skips only the device
				// check. Entries whose fw_id is none of the three app indexes land in no list.
				if ((showDisableFw || fw.enable) && (device == null || IsThisFirmwareSuitableForMe(device, fw))
						|| ignoreAllMatch)
				{
					if (fw.fw_id == (int)Device.AppIndex.SYSTEM)
						sys_list.Add(fw);
					if (fw.fw_id == (int)Device.AppIndex.BRALADEX)
						braladex_list.Add(fw);
					if (fw.fw_id == (int)Device.AppIndex.GRBL)
						grbl_list.Add(fw);
				}
			}

			return (sys_list, braladex_list, grbl_list);
		}

		// fill the combox by fwid
		// sys_id = 1, braladex_id = 2, grbl_id = 3
		public void GetMatchedFwAndFillCombox(Device? device, System.Windows.Forms.ComboBox boxSys, System.Windows.Forms.ComboBox boxBRALADEX, System.Windows.Forms.ComboBox boxGRBL, bool showDisableFw = false, bool ignoreAllMatch = false)
		{
			var res = GetMatchedFirmwareList(device, showDisableFw, ignoreAllMatch); // fw_list have inited
			boxSys.Items.Clear();
			boxBRALADEX.Items.Clear();
			boxGRBL.Items.Clear();

			foreach (var fw in res.sys_list)
			{
				boxSys.Items.Add(fw.fw_type + " " + fw.fw_version);
			}
			foreach (var fw in res.braladex_list)
			{
				boxBRALADEX.Items.Add(fw.fw_type + " " + fw.fw_version);
			}
			foreach (var fw in res.grbl_list)
			{
				boxGRBL.Items.Add(fw.fw_type + " " + fw.fw_version);
			}

			// This selects the last entry in catalogue order. An empty list gives -1, which leaves
			// the box with no selection.
			boxSys.SelectedIndex = boxSys.Items.Count - 1;
			boxBRALADEX.SelectedIndex = boxBRALADEX.Items.Count - 1;
			boxGRBL.SelectedIndex = boxGRBL.Items.Count - 1;

			boxSys.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			boxBRALADEX.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			boxGRBL.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		}

	}
}
