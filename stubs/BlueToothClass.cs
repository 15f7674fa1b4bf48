// Stand-in for the PC's Bluetooth stack (BlueToothClass), which this machine lacks: for now it
// finds no device and every call fails.
using System.Collections.Generic;

namespace PetReader_SW
{
	public static class BlueToothClass
	{
		public static IList<string> GetDevicesBluetooth() { return new List<string>(); }

		public static IList<string> GetRememberedDevicesBluetooth(IList<string> ports) { return new List<string>(); }

		public static bool Pairbluetooth(string address, string pin) { return false; }

		public static bool Connect(string address) { return false; }

		public static bool RemoveDevice(string address) { return false; }
	}
}
