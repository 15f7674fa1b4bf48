// Stand-in for a pet RFID reader on a serial port (this machine has none): plays one reader model
// over stdin/stdout as raw bytes; socat joins it to a pseudo-terminal linked as COMn (README.md,
// "Simulated reader"). It registers its port in HKLM\HARDWARE\DEVICEMAP\SERIALCOMM while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Mono.Unix;
using Mono.Unix.Native;

namespace SimReader
{
	/// <summary>
	/// Runs one simulated reader model over stdin and stdout. Main takes MODEL and COMn, then
	/// options from the arguments or, when none are given, from the newline-separated SIM_ARGS
	/// variable; an unknown option or a missing port ends in the usage text. Each chunk read from
	/// stdin is appended to one input buffer and handed to the Device under sendLock, the lock that
	/// Send and the scan-file watcher also take. While the device is in its bootloader, input and
	/// scans are dropped. The port is written into the SERIALCOMM registry key, and Exit runs the
	/// queued atExit undo steps on end of input or on SIGTERM, SIGINT or SIGHUP.
	/// </summary>
	class Options
	{
		public string Model, Port, Memory, Scan, Serial = "0123456789", Name, Fw, Hw, BtName, BtAddress, BtPin;
		public bool Bluetooth, Usb;
		public List<string> BtSee = new List<string>();
	}

	static class Program
	{
		public static readonly Encoding Enc = Encoding.GetEncoding(28591);
		static readonly object sendLock = new object();
		static readonly List<Action> atExit = new List<Action>();
		static Stream stdout;
		static Device device;

		static int Main(string[] args)
		{
			string env = Environment.GetEnvironmentVariable("SIM_ARGS");
			if (args.Length == 0 && env != null)
				args = env.Split('\n');
			Options o = new Options();
			for (int i = 2; i < args.Length; i++)
			{
				string a = args[i], v = i + 1 < args.Length && a != "--bluetooth" && a != "--usb" ? args[++i] : null;
				switch (a)
				{
					case "--memory": o.Memory = v; break;
					case "--scan": o.Scan = v; break;
					case "--bluetooth": o.Bluetooth = true; break;
					case "--usb": o.Usb = true; break;
					case "--serial": o.Serial = v; break;
					case "--name": o.Name = v; break;
					case "--fw": o.Fw = v; break;
					case "--hw": o.Hw = v; break;
					case "--bt-name": o.BtName = v; break;
					case "--bt-address": o.BtAddress = v; break;
					case "--bt-pin": o.BtPin = v; break;
					case "--bt-see": o.BtSee.Add(v); break;
					default: args = new string[0]; break;
				}
			}
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: SimReader MODEL COMn [--memory FILE] [--scan FILE] [--bluetooth | --usb] [--serial S] [--name N] [--fw V] [--hw V]\n"
					+ "  [--bt-name NAME --bt-address HEX12 --bt-pin PIN] [--bt-see ADDR,NAME]...\n"
					+ "  MODEL: dorlavia9000 stocky rs420 gprplus lpr rs320 afx100 hpr hprlogger");
				return 2;
			}
			o.Model = args[0];
			o.Port = args[1];
			bool inRange = o.BtName != null || o.BtAddress != null || o.BtPin != null;
			o.BtAddress = o.BtAddress ?? "0018E4" + new string(o.Port.Where(char.IsDigit).ToArray()).PadLeft(6, '0');
			device = Create(o);
			if (device == null)
			{
				Console.Error.WriteLine("unknown model " + o.Model);
				return 2;
			}
			if (o.Memory != null && File.Exists(o.Memory))
				device.LoadMemory(o.Memory);

			stdout = Console.OpenStandardOutput();
			UnixSignal[] signals = { new UnixSignal(Signum.SIGTERM), new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGHUP) };
			new Thread(() => { UnixSignal.WaitAny(signals); Exit(); }) { IsBackground = true }.Start();
			Register(o);
			if (inRange)
				WriteBluetoothFile(o);
			if (o.Scan != null)
				new Thread(() => WatchScanFile(o.Scan)) { IsBackground = true }.Start();
			Console.Error.WriteLine("SimReader " + o.Model + " ready on " + o.Port);

			Stream stdin = Console.OpenStandardInput();
			List<byte> input = new List<byte>();
			byte[] buffer = new byte[4096];
			int n;
			while ((n = stdin.Read(buffer, 0, buffer.Length)) > 0)
			{
				lock (sendLock)
				{
					if (device.InBootloader)
						continue;
					input.AddRange(buffer.Take(n));
					device.Process(input);
				}
			}
			Exit();
			return 0;
		}

		static Device Create(Options o)
		{
			switch (o.Model)
			{
				case "dorlavia9000": case "rs420": case "gprplus": case "lpr": return new DorlaviaDevice(o);
				case "stocky": return new StockyDevice(o);
				case "rs320": case "afx100": return new LegacyDevice(o);
				case "hpr": case "hprlogger": return new HprDevice(o);
			}
			return null;
		}

		public static void Send(string text)
		{
			Send(Enc.GetBytes(text));
		}

		public static void Send(byte[] data)
		{
			lock (sendLock)
			{
				stdout.Write(data, 0, data.Length);
				stdout.Flush();
			}
		}

		static void WatchScanFile(string path)
		{
			long pos = File.Exists(path) ? new FileInfo(path).Length : 0;
			string pending = "";
			while (true)
			{
				Thread.Sleep(100);
				if (!File.Exists(path) || new FileInfo(path).Length <= pos)
					continue;
				using (FileStream f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					f.Seek(pos, SeekOrigin.Begin);
					byte[] data = new byte[f.Length - pos];
					pos += f.Read(data, 0, data.Length);
					pending += Enc.GetString(data);
				}
				int eol;
				while ((eol = pending.IndexOf('\n')) >= 0)
				{
					string line = pending.Substring(0, eol).Trim();
					pending = pending.Substring(eol + 1);
					if (line.Length > 0)
						lock (sendLock)
							if (!device.InBootloader)
								device.Scan(line);
				}
			}
		}

		// The port's number names the registry value: \Device\Serial<N>, \Device\BthModem<N> or \Device\USBSER<N>.
		static void Register(Options o)
		{
			string value = (o.Bluetooth ? @"\Device\BthModem" : o.Usb ? @"\Device\USBSER" : @"\Device\Serial") + new string(o.Port.Where(char.IsDigit).ToArray());
			EditRegistry(k => k.SetValue(value, o.Port));
			atExit.Add(() => EditRegistry(k => k.DeleteValue(value, false)));
		}

		// Other simulated readers edit the same key: a lock file keeps them apart (one older than 3 s is stale).
		static void EditRegistry(Action<RegistryKey> edit)
		{
			string lockFile = Path.Combine(Path.GetTempPath(), "sim-reader-registry.lock");
			FileStream held = null;
			for (int i = 0; i < 60 && held == null; i++)
			{
				try { held = new FileStream(lockFile, FileMode.CreateNew); }
				catch (IOException) { Thread.Sleep(50); }
			}
			try
			{
				using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
				{
					edit(k);
					k.Flush();
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("SimReader: registry: " + e.Message);
			}
			finally
			{
				if (held != null)
					held.Dispose();
				File.Delete(lockFile);
			}
		}

		// One file per simulated Bluetooth reader, for the stand-in of the PC's Bluetooth stack.
		static void WriteBluetoothFile(Options o)
		{
			string dir = Environment.GetEnvironmentVariable("SIM_BLUETOOTH_DIR") ?? "/tmp/sim-bluetooth";
			string file = Path.Combine(dir, o.Port + ".txt");
			Directory.CreateDirectory(dir);
			File.WriteAllLines(file, new[] { "name=" + o.BtName, "address=" + o.BtAddress, "pin=" + o.BtPin, "port=" + o.Port, "pty=" + Path.GetFullPath(o.Port), "model=" + o.Model });
			atExit.Add(() => File.Delete(file));
		}

		public static string UsbDeviceFile
		{
			get { return Environment.GetEnvironmentVariable("USB_DEVICES") ?? "usb_devices.txt"; }
		}

		public static void AddUsbDevice(string line)
		{
			File.AppendAllText(UsbDeviceFile, line + "\n");
			atExit.Add(() => File.WriteAllLines(UsbDeviceFile, File.ReadAllLines(UsbDeviceFile).Where(l => l != line)));
		}

		static void Exit()
		{
			lock (atExit)
			{
				foreach (Action a in atExit)
					try { a(); } catch { }
				atExit.Clear();
			}
			Syscall._exit(0);
		}
	}
}
