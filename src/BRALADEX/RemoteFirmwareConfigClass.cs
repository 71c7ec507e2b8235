/*
 * Turns a parsed remote firmware list into Firmware objects, in list order, mapping each type name
 * to an app index and parsing the version and the hex CRC, flash address and check code.
 */
using System;
using System.Collections.Generic;
using Library.Types;

namespace BRALADEX
{
	public class RemoteFirmwareConfigClass
	{
		public List<RemoteFirmwareConfigClass.FirmwareJson> firmware_list;
		public List<Firmware> ToFirmwareList()
		{
			List<Firmware> list = new List<Firmware>();
			// firmware_list must be set before the call; an empty list gives an empty result.
			foreach (RemoteFirmwareConfigClass.FirmwareJson firmwareJson in this.firmware_list)
			{
				Firmware item = new Firmware();
				item.enable = firmwareJson.enable;
				item.fw_type = firmwareJson.fw_type;
				// Names are compared in lower case, so "GRBL" matches; any other name leaves fw_id
				// unset here.
				if (firmwareJson.fw_type.ToLower() == "system")
				{
					item.fw_id = (int)Device.AppIndex.SYSTEM;
				}
				if (firmwareJson.fw_type.ToLower() == "braladex")
				{
					item.fw_id = (int)Device.AppIndex.BRALADEX;
				}
				if (firmwareJson.fw_type.ToLower() == "grbl")
				{
					item.fw_id = (int)Device.AppIndex.GRBL;
				}
				item.fw_version = new Ver(firmwareJson.fw_version);
				item.bin_url = firmwareJson.bin_url;
				// Base-16 parsing: "1A2B" gives 6699, "FFFFFFFF" gives -1, and non-hex text
				// throws.
				item.bin_crc = Convert.ToInt32(firmwareJson.bin_crc, 16);
				item.bin_flash_addr = Convert.ToInt32(firmwareJson.bin_flash_addr, 16);
				item.bin_check_code = Convert.ToInt32(firmwareJson.bin_check_code, 16);
				item.match_device_list = firmwareJson.match_device_list;
				list.Add(item);
			}
			return list;
		}
		public class FirmwareJson
		{
			public bool enable;
			public string fw_type;
			public string fw_version;
			public string bin_url;
			public string bin_crc;
			public string bin_flash_addr;
			public string bin_check_code;
			public List<MatchDevice> match_device_list;
		}
	}
}
