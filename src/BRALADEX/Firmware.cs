using Library.Types;
using System.Collections.Generic;

namespace BRALADEX
{
    /// <summary>
    /// One entry of the remote firmware list; fw_id is the app it updates (1 SYSTEM, 2 BRALADEX,
    /// 3 GRBL) and bin_cache holds the bin once downloaded.
    /// </summary>
    public class Firmware
    {
        public bool enable;
        public string fw_type;
        public int fw_id;
        public Ver fw_version;
        public string bin_url;
        public int bin_crc;
        public int bin_flash_addr;
        public int bin_check_code;
        public List<MatchDevice> match_device_list;
        public byte[] bin_cache;
    }

    /// <summary>
    /// A device model a firmware suits, with the system and hardware version ranges it needs.
    /// </summary>
    public class MatchDevice
    {
        public string device_type;
        public string sys_ver_min;
        public string sys_ver_max;
        public string hw_ver_min;
        public string hw_ver_max;
    }
}
