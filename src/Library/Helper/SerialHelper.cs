using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace Library.Helper
{
    public static class SerialHelper
    {
        /// <summary>
        /// Port names, such as "COM3", whose device's friendly name, such as "USB-SERIAL CH340
        /// (COM3)", contains the keyword. Where WMI is missing (Mono), the port name stands as the
        /// friendly name.
        /// </summary>
        public static List<string> GetPortFriendlyNameContains(string keyword)
        {
            var ports = new List<string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("select * from Win32_PnPEntity where Name like '%(COM%'"))
                {
                    foreach (ManagementBaseObject mb in searcher.Get())
                    {
                        var name = mb.Properties["Name"].Value?.ToString();
                        var match = name == null ? null : Regex.Match(name, @"\((COM\d+)\)");
                        if (match != null && match.Success && name.Contains(keyword))
                            ports.Add(match.Groups[1].Value);
                    }
                }
            }
            catch (Exception)
            {
                ports = SerialPort.GetPortNames().Where(p => p.Contains(keyword)).ToList();
            }
            ports.Sort();
            return ports;
        }
    }
}
