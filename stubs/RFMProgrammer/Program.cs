// Stand-in for RFMProgrammer.exe, the outside program that flashes a Dorlavia 9000's RFM module: it checks
// that its -f file can be read and its -c port can be opened, says so, and exits (0 when both could).
using System;
using System.IO;
using System.IO.Ports;

static class Program
{
	static int Main(string[] args)
	{
		int f = Array.IndexOf(args, "-f"), c = Array.IndexOf(args, "-c");
		if (f < 0 || c < 0 || f + 1 >= args.Length || c + 1 >= args.Length)
		{
			Console.Error.WriteLine("usage: RFMProgrammer -f FILE -c PORT");
			return 2;
		}
		try
		{
			long size = new FileInfo(args[f + 1]).Length;
			using (SerialPort port = new SerialPort(args[c + 1]))
				port.Open();
			Console.WriteLine("RFMProgrammer stand-in: " + args[f + 1] + " (" + size + " bytes) for " + args[c + 1]);
			return 0;
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("RFMProgrammer stand-in: " + e.Message);
			return 1;
		}
	}
}
