// Stand-in for the PC's USB device list (Util.USBClass), which this machine lacks.
// A device is present while a line "VID PID className" (hex ids) stands in the file that
// USB_DEVICES names, or usb_devices.txt in the working directory; a simulated reader writes
// its bootloader's line there.
using System;
using System.IO;

namespace Util
{
	public class USBClass
	{
		public class DeviceProperties
		{
			public int VID;
			public int PID;
			public string ClassName;
		}

		public static string DeviceListFile
		{
			get { return Environment.GetEnvironmentVariable("USB_DEVICES") ?? "usb_devices.txt"; }
		}

		public static bool GetUSBDevice(int vid, int pid, ref DeviceProperties properties, bool getCOMPort, string className)
		{
			if (!File.Exists(DeviceListFile))
				return false;
			foreach (string line in File.ReadAllLines(DeviceListFile))
			{
				string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length >= 3 && Convert.ToInt32(parts[0], 16) == vid && Convert.ToInt32(parts[1], 16) == pid
					&& (className == null || parts[2] == className))
				{
					properties.VID = vid;
					properties.PID = pid;
					properties.ClassName = parts[2];
					return true;
				}
			}
			return false;
		}
	}
}
