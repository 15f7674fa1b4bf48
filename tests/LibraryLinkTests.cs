/*
 * Integration tests that drive the reader protocol classes against a simulated reader on a named
 * serial port. Open links a 9600-baud ReaderCom, builds the protocol by its parameterless
 * constructor and reports Connect's result through an out flag. Each test then checks the identity
 * properties, the LiveTag event or the ConnectionClose event. The simulator sits in a using block,
 * so it stops even when an assertion fails.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using GarlaFen;
using Xunit;

namespace Tests
{
	public class LibraryLinkTests
	{
		/// <summary>
		/// Returns the reader even when Connect fails, so L1 can ignore the wrong family's
		/// instance; a port that will not open fails the test at once.
		/// </summary>
		static ReaderProtocol Open(string port, Type protocol, out bool connected)
		{
			ReaderCom link = new ReaderCom(port, 9600);
			Assert.True(link.Open());
			ReaderProtocol reader = (ReaderProtocol)Activator.CreateInstance(protocol);
			connected = reader.Connect(link);
			return reader;
		}

		// L1: a protocol class takes its own reader, not another family's, and reads back its identity.
		[Theory]
		[InlineData("dorlavia9000", typeof(Dorlavia9000), typeof(ValbelioAFX100), "COM210", "06.020", "4242|Dorlavia HD (NZ)|06.020||")]
		[InlineData("stocky", typeof(DorlaviaStocky), typeof(ValbelioGprPlus), "COM211", "02.01.03.05a", "|Dorlavia Stocky|02.01.03.05a||")]
		[InlineData("rs420", typeof(ValbelioRS420), typeof(HPR), "COM212", "1.51", "4242|HD|1.51||0/5000")]
		[InlineData("gprplus", typeof(ValbelioGprPlus), typeof(ValbelioAFX100), "COM213", "1.52", "4242|HD|1.52|H2|0/5000")]
		[InlineData("lpr", typeof(ValbelioLpr), typeof(DorlaviaStocky), "COM214", "1.53", "4242|HD|1.53|H2|0/5000")]
		[InlineData("rs320", typeof(ValbelioRS320), typeof(Dorlavia9000), "COM215", "2.05", "4242|Valbelio RS320/RS340 (HD)|2.05|H2|0/500")]
		[InlineData("afx100", typeof(ValbelioAFX100), typeof(ValbelioGprPlus), "COM216", "1.03", "4242|Valbelio AFX-100|1.03|H2|0/500")]
		[InlineData("hpr", typeof(HPR), typeof(ValbelioRS320), "COM217", "1.2.3", "|HD|1.2.3||")]
		[InlineData("hprlogger", typeof(HPRLogger), typeof(ValbelioLpr), "COM218", "1.2.4", "|HD|1.2.4||")]
		public void L1_IdentifiesItsOwnReaderOnly(string model, Type own, Type other, string port, string fw, string identity)
		{
			using (new SimulatedReader(model, port, null, null, "--serial", "4242", "--name", "HD", "--fw", fw, "--hw", "H2"))
			{
				bool connected;
				// The wrong family is tried first on the same simulator; the right protocol,
				// opened just after on that port, must still connect.
				Open(port, other, out connected);
				Assert.False(connected);
				ReaderProtocol reader = Open(port, own, out connected);
				Assert.True(connected);
				// Fields a family does not report join as empty text, so "|HD|1.2.3||" for HPR
				// means only the name and software version were filled.
				Assert.Equal(identity, string.Join("|", reader.DeviceID, reader.DeviceName, reader.SoftwareVersion, reader.HardwareVersion, reader.MemoryLevel));
				reader.Disconnect();
			}
		}

		// L2: each line the reader reads arrives as LiveTag until StopLiveRecording.
		[Fact]
		public void L2_LiveTagsUntilStopped()
		{
			using (SimulatedReader sim = new SimulatedReader("gprplus", "COM220"))
			{
				bool connected;
				ReaderProtocol reader = Open(sim.PortName, typeof(ValbelioGprPlus), out connected);
				Assert.True(connected);
				BlockingCollection<string> tags = new BlockingCollection<string>();
				// The handler is added once and stays on the same reader object across the
				// reconnect below, so the last tag also reaches this collection.
				reader.LiveTag += tags.Add;
				reader.StopLiveRecording();
				reader.StartLiveRecording();
				sim.Scan("982 000123456789");
				string tag;
				Assert.True(tags.TryTake(out tag, 5000));
				Assert.Equal("982 000123456789", tag);
				reader.StopLiveRecording();
				sim.Scan("982 000123456790");
				Assert.False(tags.TryTake(out tag, 1000));
				// The link drops while recording; once reconnected, recording starts again.
				reader.StartLiveRecording();
				reader.Connection.Close();
				Thread.Sleep(500);
				reader.Disconnect();
				ReaderCom link = new ReaderCom(sim.PortName, 9600);
				Assert.True(link.Open() && reader.Connect(link));
				reader.StartLiveRecording();
				sim.Scan("982 000123456791");
				Assert.True(tags.TryTake(out tag, 5000));
				reader.Disconnect();
			}
		}

		// L13: when the reader goes away, the ping re-test fails and ConnectionClose reports an error.
		[Fact]
		public void L13_LostReaderClosesWithError()
		{
			using (SimulatedReader sim = new SimulatedReader("afx100", "COM221"))
			{
				bool connected;
				ReaderProtocol reader = Open(sim.PortName, typeof(ValbelioAFX100), out connected);
				Assert.True(connected);
				BlockingCollection<bool> closed = new BlockingCollection<bool>();
				reader.ConnectionClose += (s, e) => closed.Add(e.Error);
				sim.Kill();
				bool error;
				// Both the event within 20 seconds and a true Error flag are required; a close
				// without error fails the test.
				Assert.True(closed.TryTake(out error, 20000) && error);
			}
		}
	}
}
