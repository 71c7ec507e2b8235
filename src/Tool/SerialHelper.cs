/*
 * Queries WMI for Plug and Play devices whose name contains CH340. One overload returns the full
 * device names. The other takes the port name out of each device name, fills a ComboBox with these
 * and selects the first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.IO.Ports;
using Extension;
using System.Management;
using System.Windows.Forms;

namespace Tool
{
    public static class SerialHelper
    {
        public static List<string> GetSerialList()
        {
            List<string> comList = new List<string>();

            // The % on both sides of the LIKE pattern matches CH340 anywhere in Name.
            using (ManagementObjectSearcher sec = new ManagementObjectSearcher("select * from Win32_PnPEntity where Name like '%CH340%'"))
            {
                foreach (ManagementBaseObject mb in sec.Get())
                {
                    // Devices with no Name value are skipped.
                    if (mb.Properties["Name"].Value != null)
                    {
                        string name = mb.Properties["Name"].Value.ToString();
                        comList.Add(name);
                    }
                }
            }
            return comList;
        }

        public static void GetSerialList(ComboBox comboBox)
        {
            List<string> comList = new List<string>();
            using (ManagementObjectSearcher mos = new ManagementObjectSearcher("select * from Win32_PnPEntity where Name like '%CH340%'"))
            {
                foreach (ManagementBaseObject mbt in mos.Get())
                {
                    if (mbt.Properties["Name"].Value != null)
                    {
                        string name = mbt.Properties["Name"].Value.ToString();
                        comList.Add(name);
                    }
                }
            }
            // Clearing first means that repeated calls replace the list rather than add to it.
            comboBox.Items.Clear();
            foreach (string comName in comList)
            {
                // Example: "USB-SERIAL CH340 (COM3)" gives a start at "COM" and an end at ")", so
                // the port name is "COM3".
                int start = comName.IndexOf("COM");
                int end = comName.IndexOf(")");
                string portName = comName.Substring(start, end - start);
                comboBox.Items.Add(portName);
            }

            // Index 0 needs at least one item, so nothing is selected when no port was found.
            if (comboBox.Items.Count != 0)
                comboBox.SelectedIndex = 0;
        }
    }
}
