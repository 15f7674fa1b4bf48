/*
 * Compares firmware versions and launches firmware updates for a Dorlavia9000. Each updater reads
 * the current version from the reader and supplies a comparer. On StartReprogram it saves the port
 * name, disconnects the reader and starts an external flashing process, returning true as soon as
 * that process starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace GarlaFen
{
	public class Dorlavia9000VersionComparer : IComparer<string>
	{

		#region IComparer<string> Members

		/// <summary>
		/// Text after a comma is ignored. Each side must contain two digits, a dot and three digits
		/// and be at most six characters long, or the result is 1. Valid strings compare as
		/// numbers: "02.105" against "02.098" gives 2.105 &gt; 2.098, so 1.
		/// </summary>
		public int Compare(string x, string y)
		{
			

			if (x.IndexOf(',') > 0)
				x = x.Substring(0, x.IndexOf(',')).Trim();

			if (y.IndexOf(',') > 0)
				y = y.Substring(0, y.IndexOf(',')).Trim();

			if ((!System.Text.RegularExpressions.Regex.IsMatch(x, @"[0-9]{2}\.[0-9]{3}")) ||
				(!System.Text.RegularExpressions.Regex.IsMatch(y, @"[0-9]{2}\.[0-9]{3}")))
					return 1;

			if (x.Length > 6 || y.Length > 6)
				return 1;

			double version1 = double.Parse(x);
			double version2 = double.Parse(y);

			if (version1 > version2)
				return 1;
			else if (version1 < version2)
				return -1;

			return 0;
		}
		#endregion
	}

	public class Dorlavia9000SWUpdate : IReaderReprogram
	{
		private Dorlavia9000 reader;
		public override string Name { get { return "Reader Firmware"; } }
		public override string FolderName { get { return "Dorlavia9000-" + reader.MajorSoftwareVersion; } }

		public Dorlavia9000SWUpdate(Dorlavia9000 unit) { reader = unit; }

		public override string GetCurrentVersion() { return reader.SoftwareVersion; }

		public override IComparer<string> VersionComparer() { return new Dorlavia9000VersionComparer(); }

		/// <summary>
		/// Saves the port name before disconnecting, then restarts this same program elevated
		/// through the "runas" verb with -flashsimple, the port and the quoted file.
		/// </summary>
		public override bool StartReprogram(string filename)
		{
			string connection = reader.Connection.Name;
			reader.EnterBootloader();
			System.Threading.Thread.Sleep(1000);
			reader.Disconnect(false);

			ProcessStartInfo si = new ProcessStartInfo();

			si.FileName = System.Windows.Forms.Application.ExecutablePath;
			si.Verb = "runas";
			si.WindowStyle = ProcessWindowStyle.Hidden;
			si.UseShellExecute = true;
			si.Arguments = "-flashsimple " + connection + " \"" + filename + "\"";

			using (Process.Start(si)) { }
			return true;
		}
	}

	public class Dorlavia9000RFMUpdate : IReaderReprogram
	{
		private Dorlavia9000 reader;
		public override string Name { get { return "RFM Firmware"; } }
		public override string FolderName { get { return "Dorlavia" + reader.RFMVersion.Substring(0, 3); } }

		public Dorlavia9000RFMUpdate(Dorlavia9000 unit) { reader = unit; }


		/// <summary>
		/// Returns the text after the second dot, so "1.2.34" gives "34". With fewer than two dots
		/// the whole version is returned.
		/// </summary>
		public override string GetCurrentVersion() 
		{
			string parts = reader.RFMVersion;
			
			int dot = parts.IndexOf('.', parts.IndexOf('.') + 1);
			if (dot > 0)
				parts = parts.Substring(dot + 1);
			return parts;
		}

		public override IComparer<string> VersionComparer() { return new VersionStringCompare(0); }

		public override bool StartReprogram(string filename)
		{
			string connection = reader.Connection.Name;
			reader.Disconnect(false);
			System.Threading.Thread.Sleep(1000);
			using (Process.Start("RFMProgrammer.exe", "-f \"" + filename + "\" -c \"" + connection + "\"")) { }
			return true;
		}
	}}
