/*
 * Probes one serial link opened at 9600 baud with each protocol in array order and keeps the first
 * whose Connect succeeds. The rest of the run then goes through that protocol object alone:
 * identity, stored sessions, then live tags. Exit code 1 means no protocol answered or the port
 * did not open; 0 means the run finished.
 */
using System;
using GarlaFen;

namespace ReaderExample
{
	/// <summary>
	/// Connects the reader on the port named on the command line, prints its identity and its
	/// sessions, then prints live tags until Enter.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			string port = args.Length > 0 ? args[0] : "COM1";
			// The order matters: every protocol is tried on the same open link, so an earlier
			// protocol that accepts the reader stops the search before later ones are tried.
			ReaderProtocol[] protocols = { new ValbelioGprPlus(), new ValbelioRS420(), new ValbelioLpr(), new Dorlavia9000(),
				new DorlaviaStocky(), new ValbelioAFX100(), new ValbelioRS320(), new HPR(), new HPRLogger() };
			ReaderProtocol reader = null;
			ReaderCom link = new ReaderCom(port, 9600);
			if (link.Open())
			{
				foreach (ReaderProtocol protocol in protocols)
				{
					if (protocol.Connect(link))
					{
						reader = protocol;
						break;
					}
				}
			}
			if (reader == null)
			{
				// This runs whether Open failed or every protocol refused, so the link is closed
				// in both cases.
				link.Close();
				Console.WriteLine("No reader on " + port);
				return 1;
			}

			Console.WriteLine("{0} ({1}) on {2}", reader.DeviceName, reader.ProtocolName, reader.PortName);
			Console.WriteLine("ID {0}, software {1}, hardware {2}, memory {3}", reader.DeviceID, reader.SoftwareVersion, reader.HardwareVersion, reader.MemoryLevel);
			foreach (ReaderFile file in reader.GetFileList())
			{
				TagRead[] tags = reader.GetFile(file);
				Console.WriteLine("Session {0}: {1} tags", file.Name, tags.Length);
				foreach (TagRead tag in tags)
					Console.WriteLine("  {0} {1} {2}", tag.Tag, tag.Timestamp, string.Join(",", tag.Fields ?? new string[0]));
			}

			Console.WriteLine("Live tags, Enter to stop");
			// The handler is attached before recording starts, so the first live tag is printed
			// too.
			reader.LiveTag += tag => Console.WriteLine("  " + tag);
			reader.StartLiveRecording();
			Console.ReadLine();
			reader.StopLiveRecording();
			reader.Disconnect();
			return 0;
		}
	}
}
