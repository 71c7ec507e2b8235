using System.Collections.Generic;

namespace BRALADEX
{
    /// <summary>
    /// The device's USB serial adapter is a CH340, found by its friendly name as
    /// Tool.SerialHelper finds it.
    /// </summary>
    public static class USBHelper
    {
        public static List<string> GetBraladexDevicePort()
        {
            return Library.Helper.SerialHelper.GetPortFriendlyNameContains("CH340");
        }

        public static int GetBraladexDeviceCount()
        {
            return GetBraladexDevicePort().Count;
        }
    }
}
