/*
 * Finds the serial ports Windows lists in the registry and wraps one as a reader connection. Each
 * concrete class filters the port list by the hardware prefix in the registry device name, then
 * uses the shared ReaderSerial base, which owns one SerialPort configured at construction. Every
 * send and read locks that port so calls from different threads don't interleave. Failures are
 * reported as false, -1, "", null or 0 rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using Microsoft.Win32;
using System.Collections.ObjectModel;

namespace GarlaFen
{
	public class ReaderBluetooth : ReaderSerial
	{
		#region Public Static Methods

		/// <summary>
		/// Keeps only devices whose name starts with "Bth", copied into a new collection. The
		/// result may be empty or short if the registry can't be read.
		/// </summary>
		public static IList<string> AvailableConnections()
		{
			Collection<string> retval = null;
			List<string> portList = new List<string>();
			string[] extras = { "Bth" };

			ReaderSerial.GetAllPortList(portList, extras);

			int remaining = portList.Count;
			int index = 0;
			retval = new Collection<string>();
			while (remaining > 0)
			{
				string item = portList[index++];
				retval.Add(item);
				remaining--;
			}

			return retval;
		}

		#endregion

		public ReaderBluetooth(string portName)
			: base(portName, 9600)
		{
		}

	}


	public class ReaderCom : ReaderSerial
	{
		public static IList<string> AvailableConnections()
		{
			Collection<string> retval = null;
			List<string> portList = new List<string>();
			// A device starting with any of these three prefixes counts as an ordinary COM port.
			string[] extras = { "Ser", "Pro", "OXMF" };

			ReaderSerial.GetAllPortList(portList, extras);

			int remaining = portList.Count;
			int index = 0;
			retval = new Collection<string>();
			while (remaining > 0)
			{
				string item = portList[index++];
				retval.Add(item);
				remaining--;
			}

			return retval;
		}

		public ReaderCom(string portName, int baud)
			: base(portName, baud)
		{
		}

	}


	public class ReaderOthers : ReaderSerial
	{
		public static IList<string> AvailableConnections()
		{
			Collection<string> retval = null;
			List<string> portList = new List<string>();

			// With no prefixes, GetAllPortList keeps every device not starting with "Bth", "Ser"
			// or "Pro", so an "OXMF" device appears here as well as in the ReaderCom list.
			ReaderSerial.GetAllPortList(portList);

			int remaining = portList.Count;
			int index = 0;
			retval = new Collection<string>();
			while (remaining > 0)
			{
				string item = portList[index++];
				retval.Add(item);
				remaining--;
			}

			return retval;
		}

		public ReaderOthers(string portName, int baud)
			: base(portName, baud)
		{
		}

	}

	public abstract class ReaderSerial : IReaderConnection
	{
		#region Fields

		/// <summary>
		/// The one port this connection owns; it is also the lock object for all I/O.
		/// </summary>
		private SerialPort port;

		#endregion

		#region Public Properties

		public override bool Connected { get { return port.IsOpen; } }

		public override string Name { get { return port.PortName; } }

		#endregion

		/// <summary>
		/// Configures the port but does not open it: 8 data bits, no parity, one stop bit and CRLF
		/// line ending. The 500 ms timeouts make a blocking read or write fail after half a second.
		/// </summary>
		public ReaderSerial(string portName, int baud)
		{
			port = new SerialPort();
			port.PortName = portName;
			port.NewLine = "\r\n";
			port.BaudRate = baud;
			port.DataBits = 8;
			port.Parity = Parity.None;
			port.StopBits = StopBits.One;
			port.Handshake = Handshake.None;
			port.ReadTimeout = 500;
			port.WriteTimeout = 500;
			port.ReadBufferSize = 16384;
			port.Encoding = Encoding.Default;

		}

		/// <summary>
		/// Reopens from scratch. If closing throws while the port stays open, the call returns
		/// false. Errors from Open are swallowed, so success is judged only by IsOpen afterwards.
		/// </summary>
		protected override bool do_connect()
		{
			try
			{
				if (port.IsOpen)
					port.Close();
			}
			catch
			{
				if (port.IsOpen)
					return false;
			}
			try
			{
				port.Open();
			}
			catch (Exception)
			{
			}
			if (port.IsOpen)
			{
				return true;
			}
			return false;
		}

		protected override bool do_disconnect()
		{
			try
			{
				if (port.IsOpen)
					port.Close();
			}
			catch
			{
				return false;
			}
			return true;
		}

		protected override bool do_send(byte[] tx, int offset, int length)
		{
			if (!port.IsOpen)
				return false;
			try
			{
				lock (port)
				{
					port.Write(tx, offset, length);
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gives -1 when the port can't be queried, for example while it is closed.
		/// </summary>
		public override int ReceivedLength()
		{
			try
			{
				lock (port)
				{
					return port.BytesToRead;
				}
			}
			catch (Exception)
			{
				return -1;
			}
		}

		/// <summary>
		/// A positive length reads that many chars once at least that many are waiting, else
		/// returns "". A negative length returns everything buffered; 0 always returns "".
		/// </summary>
		public override string ReceivedString(int length)
		{
			try
			{
				lock (port)
				{
					if (length > 0 && port.BytesToRead >= length)
					{
						char[] buffer = new char[length];
						port.Read(buffer, 0, length);
						return new string(buffer);
					}
					else if (length < 0)
					{
						return port.ReadExisting();
					}
				}
			}
			catch (Exception) { }
			return "";
		}

		/// <summary>
		/// A length below 1 reads whatever is buffered. With nothing buffered, that zero-length
		/// read returns 0 and so yields null; a timeout or error also gives null.
		/// </summary>
		public override byte[] ReceivedBytes(int length)
		{
			try
			{
				lock (port)
				{
					if (length < 1)
						length = port.BytesToRead;
					byte[] buffer = new byte[length];
					if (port.Read(buffer, 0, length) > 0)
						return buffer;
				}
			}
			catch (Exception) { }
			return null;
		}


		/// <summary>
		/// Blocks up to the 500 ms read timeout; a timeout or error returns 0.
		/// </summary>
		public override Byte ReadByte()
		{
			try
			{
				lock (port)
				{
					return (Byte)port.ReadByte();
				}
			}
			catch (Exception) { }
			return (Byte)0;
		}

		/// <summary>
		/// Each SERIALCOMM value name is a device path and each value is its port name. A path such
		/// as "\Device\Serial0" splits into "", "Device" and "Serial0", and the third piece is
		/// matched against the prefixes. Any exception is swallowed, leaving listPort with what was
		/// added so far, unsorted.
		/// </summary>
		public static void GetAllPortList(List<String> listPort, String[] defs = null)
		{
			string PortStr = string.Empty;

			try
			{
				RegistryKey prtKey = Registry.LocalMachine.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM");
				string[] sPortNames = prtKey.GetValueNames();
				foreach (string sPort in sPortNames)
				{
					string sHWInfo = "";
					RegistryKey key = prtKey.OpenSubKey((string)prtKey.GetValue(sPort));
					prtKey.Flush();
					PortStr = (string)prtKey.GetValue(sPort);

					int iPos = sPort.IndexOf("\\");

					if ((iPos != -1) && (sPort.Substring(iPos + 1).Contains("\\")))
					{
						sHWInfo = sPort.Split('\\')[2];

						//choose only serial
						bool usable = false;
						if (defs == null)
						{
							if (!sHWInfo.StartsWith("Bth") && !sHWInfo.StartsWith("Ser") && !sHWInfo.StartsWith("Pro"))
								usable = true;
						}
						else
						{
							foreach (string def in defs)
							{
								if (sHWInfo.StartsWith(def))
								{
									usable = true;
									break;
								}
							}
						}

						// Keeps "COM" plus only the digits after it, so "COM12x" becomes "COM12".
						if (usable && PortStr.StartsWith("COM"))
						{
							char[] port = PortStr.Substring(3).ToCharArray();
							PortStr = "COM";
							foreach (char c in port)
								if (char.IsDigit(c))
									PortStr += c;

							listPort.Add(PortStr);
						}
					}
				}
				prtKey.Close();
				// String ordering compares character by character, so "COM10" sorts before "COM2".
				listPort.Sort();
			}
			catch { }
		}
	}

}
