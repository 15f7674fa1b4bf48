using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Tests
{
	/// <summary>
	/// Runs one simulated reader (stubs/SimReader under socat) for a test, on a pseudo-terminal
	/// linked as PortName in the working directory; Dispose stops it.
	/// </summary>
	public sealed class SimulatedReader : IDisposable
	{
		static readonly string Exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/SimReader/bin/SimReader.exe"));
		readonly Process socat;

		public string PortName { get; private set; }
		public string ScanFile { get; private set; }

		/// <param name="options">More SimReader options, e.g. "--serial", "42", "--bluetooth".</param>
		public SimulatedReader(string model, string portName, string memoryFile = null, string scanFile = null, params string[] options)
		{
			PortName = portName;
			ScanFile = Path.GetFullPath(scanFile ?? portName + ".scan");
			File.AppendAllText(ScanFile, "");
			ProcessStartInfo psi = new ProcessStartInfo("socat", "PTY,link=" + Path.GetFullPath(portName) + ",raw,echo=0 EXEC:\"mono " + Exe + "\"")
			{ UseShellExecute = false, RedirectStandardError = true };
			List<string> args = new List<string> { model, portName, "--scan", ScanFile };
			if (memoryFile != null)
				args.AddRange(new[] { "--memory", memoryFile });
			args.AddRange(options);
			psi.EnvironmentVariables["SIM_ARGS"] = string.Join("\n", args);
			socat = Process.Start(psi);
			Task<bool> ready = Task.Run(() =>
			{
				string line;
				while ((line = socat.StandardError.ReadLine()) != null)
					if (line.Contains(" ready on "))
						return true;
				return false;
			});
			if (!ready.Wait(30000) || !ready.Result)
				throw new Exception("simulated " + model + " did not start on " + portName);
		}

		/// <summary>The reader reads this tag (a line such as "982 000123456789").</summary>
		public void Scan(string tag)
		{
			File.AppendAllText(ScanFile, tag + "\n");
		}

		/// <summary>Ends the simulated reader (SIGTERM), as when it is switched off.</summary>
		public void Kill()
		{
			if (!socat.HasExited)
				Process.Start("bash", "-c \"kill -TERM " + socat.Id + "\"").WaitForExit();
			socat.WaitForExit(5000);
		}

		public void Dispose()
		{
			Kill();
			File.Delete(ScanFile);
		}
	}
}
