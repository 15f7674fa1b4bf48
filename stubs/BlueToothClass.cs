// Stand-in for the PC's Bluetooth stack (BlueToothClass), which this machine lacks. The devices in
// range are the simulated readers started with a Bluetooth name, address or PIN: each one's file
// $SIM_BLUETOOTH_DIR/COMn.txt (default /tmp/sim-bluetooth) holds name=, address=, pin=, port=, pty=.
// Pairing is remembered in paired.txt there (address, name, port: one device a line, tab-separated).
// Connect gives a paired device a Bluetooth serial port as the system would: the first COM number
// above the reader's own that no registered port holds, registered as \Device\BthModem<N> = COMn in
// HKLM\HARDWARE\DEVICEMAP\SERIALCOMM and linked as COMn in the working directory to the reader's pty.
// Devices are listed as "name\u00B5port\u00B5address".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace PetReader_SW
{
	public static class BlueToothClass
	{
		static string Dir { get { return Environment.GetEnvironmentVariable("SIM_BLUETOOTH_DIR") ?? "/tmp/sim-bluetooth"; } }
		static string PairedFile { get { return Path.Combine(Dir, "paired.txt"); } }

		[DllImport("libc")]
		static extern int symlink(string target, string link);

		// The simulated readers in range, each as its file's key=value lines.
		static List<Dictionary<string, string>> InRange()
		{
			return (Directory.Exists(Dir) ? Directory.GetFiles(Dir, "COM*.txt") : new string[0])
				.Select(f => File.ReadAllLines(f).Where(l => l.Contains('=')).ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1))).ToList();
		}

		// Paired devices: address, name, port (empty until Connect).
		static List<string[]> Paired()
		{
			return File.Exists(PairedFile) ? File.ReadAllLines(PairedFile).Select(l => l.Split('\t')).ToList() : new List<string[]>();
		}

		static void SavePaired(List<string[]> paired)
		{
			File.WriteAllLines(PairedFile, paired.Select(p => string.Join("\t", p)));
		}

		public static IList<string> GetDevicesBluetooth()
		{
			List<string[]> paired = Paired();
			return InRange().Select(d => d["name"] + "\u00B5" + (paired.FirstOrDefault(p => p[0] == d["address"]) ?? new[] { "", "", "" })[2] + "\u00B5" + d["address"]).ToList();
		}

		public static IList<string> GetRememberedDevicesBluetooth(IList<string> ports)
		{
			return Paired().Select(p => p[1] + "\u00B5" + (ports.Contains(p[2]) ? p[2] : "") + "\u00B5" + p[0]).ToList();
		}

		public static bool Pairbluetooth(string address, string pin)
		{
			Dictionary<string, string> device = InRange().FirstOrDefault(d => d["address"] == address);
			if (device == null || device["pin"] != pin)
				return false;
			List<string[]> paired = Paired();
			if (!paired.Any(p => p[0] == address))
				paired.Add(new[] { address, device["name"], "" });
			SavePaired(paired);
			return true;
		}

		public static bool Connect(string address)
		{
			List<string[]> paired = Paired();
			string[] pair = paired.FirstOrDefault(p => p[0] == address);
			Dictionary<string, string> device = InRange().FirstOrDefault(d => d["address"] == address);
			if (pair == null || device == null)
				return false;
			if (pair[2] == "")
				EditRegistry(k =>
				{
					int n = int.Parse(device["port"].Substring(3)) + 1;
					while (k.GetValueNames().Any(v => (string)k.GetValue(v) == "COM" + n))
						n++;
					pair[2] = "COM" + n;
					k.SetValue(@"\Device\BthModem" + n, pair[2]);
				});
			File.Delete(pair[2]);
			symlink(device["pty"], pair[2]);
			SavePaired(paired);
			return true;
		}

		public static bool RemoveDevice(string address)
		{
			List<string[]> paired = Paired();
			string[] pair = paired.FirstOrDefault(p => p[0] == address);
			if (pair == null)
				return false;
			if (pair[2] != "")
			{
				EditRegistry(k => k.DeleteValue(@"\Device\BthModem" + pair[2].Substring(3), false));
				File.Delete(pair[2]);
			}
			paired.Remove(pair);
			SavePaired(paired);
			return true;
		}

		// The simulated readers edit the same key: their lock file keeps the writers apart.
		static void EditRegistry(Action<RegistryKey> edit)
		{
			string lockFile = Path.Combine(Path.GetTempPath(), "sim-reader-registry.lock");
			FileStream held = null;
			for (int i = 0; i < 60 && held == null; i++)
			{
				try { held = new FileStream(lockFile, FileMode.CreateNew); }
				catch (IOException) { Thread.Sleep(50); }
			}
			using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
				edit(k);
			if (held != null)
			{
				held.Dispose();
				File.Delete(lockFile);
			}
		}
	}
}
