/*
 * Drives a DORLAVIA 9000 reader over a text command protocol. Each request is a short command
 * ending in a carriage return, sent through the inherited _connection, and most replies count as
 * success only when they start with "OK". The clock methods and remote connection call GetAuth
 * first. Sessions are listed, created, deleted and compared, and variables and predefined formats
 * are applied. Updateables returns updater objects that call back into this reader for versions,
 * bootloader entry and disconnection.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;

namespace GarlaFen
{
	/// <summary>
	/// An DORLAVIA 9000 reader object, which implements the DORLAVIA 9000 protocol.
	/// </summary>
	[GarlaFen.DeviceInfo(DeviceType.Reader,"DORLAVIA 9000","Valbelio", 
		PNP="LENOXHILL",RFID=ResponderType.Host)]
	public class Dorlavia9000 : DorlaviaProtocol, IReaderClock, IReaderDeleteFile
	{
		//Data Members...
		private bool _is_remote_connected = false;
		/// <summary>
		/// ReaderTasks hands out this same object, so the value the user sets is what GetFileList
		/// reads to add "cleared" to its command.
		/// </summary>
		private ReaderProtocol.OptionTask old_sessions = new OptionTask(null, "Download Old Sessions", false, "");

		// List of the var_ids that are cosidered basic variables... country, language, 
		//	frequency, nomtag_timeout, voice_level, device name
		private readonly List<int> basic_var_ids = new List<int>(new int[] {1, 4, 95, 23, 24, 119});

		#region Public Properties

		public override string ProtocolName
		{
			get { return "Dorlavia 9000"; }
		}

		public override string DeviceID
		{
			get
			{
				string reply;
				if (!_connection.Command("i\r", 500, out reply, 50))
					return string.Empty;
				return reply;
			}
		}

		/// <summary>
		/// Builds "Dorlavia &lt;name&gt; (&lt;option&gt;)" from variables 1 and 119, stripping the
		/// OK( ) wrapper and quotes; a variable-1 reply of OK("X7") adds " (X7)". The option is
		/// omitted when it is "Default", and the name when it is "Not Set", leaving "Dorlavia ". A
		/// failed read returns null.
		/// </summary>
		public override string DeviceName
		{
			get
			{
				string reply;
				string sOption = "";
				string sName = "";
				_connection.Command("auth 4500\r", 500, out reply, 50);
				if (!_connection.Command("vr 1\r", 500, out reply, 50))
					return null;
				reply = reply.Trim();
				if (reply != "OK(\"Default\")" && reply.StartsWith("OK(") && reply.EndsWith(")"))
				{
					sOption = " (" + reply.Substring(3, reply.Length - 4).Trim('"') + ")";
				}
				
				if (!_connection.Command("vr 119\r", 500, out reply, 50))
					return null;
				reply = reply.Trim();
				if (reply != "OK(\"Not Set\")" && reply.StartsWith("OK(") && reply.EndsWith(")"))
				{
					sName = "Dorlavia " + reply.Substring(3, reply.Length - 4).Trim('"');
				}
				else
				{
					sName = "Dorlavia ";
				}


				return sName + sOption;
			}
		}

		/// <summary>
		/// Drops the first six characters of the trimmed reply; a reply of six or fewer characters
		/// comes back whole.
		/// </summary>
		public override string SoftwareVersion
		{
			get
			{
				string reply;
				if (!_connection.Command("v\r", 500, out reply, 50))
					return string.Empty;
				reply = reply.Trim();
				if (reply.Length > 6)
					return reply.Substring(6);
				return reply;
			}
		}

		/// <summary>
		/// These two characters pick the firmware folder and decide whether the RFM updater is
		/// offered.
		/// </summary>
		public string MajorSoftwareVersion
		{
			get
			{
				string version = SoftwareVersion;
				return version.Length < 2 ? version : version.Substring(0, 2);
			}
		}

		public string RFMVersion
		{
			get
			{
				string reply;
				if (!_connection.Command("rmv\r", 500, out reply, 50))
					return string.Empty;
				return reply.Trim();
			}
		}
		#endregion

		/// <summary>
		/// Accepts the reader only when the "V" reply contains a version shaped 02.nn.nn.nnn with
		/// optional word characters, then a comma and a slash-separated date of 1–2, 1–2 and 4
		/// digits.
		/// </summary>
		protected override bool test_connection(IReaderConnection connection)
		{
			string reply;
			if (!connection.Command("V\r", 500, out reply, 50))
				return false;
            Regex r = new Regex(@"02\.\d{2}\.\d{2}\.\d{3}\w*, \d{1,2}/\d{1,2}/\d{4}");
            return r.IsMatch(reply);
		}

		/// <summary>
		/// Drops any remote link before the connection closes.
		/// </summary>
		protected override void closing_connection()
		{
			if(RemoteConnected == true)
				this.RemoteConnect(null);

		}


		#region Rabbit methods

		/// <summary>
		/// Sends the auth(4500) command, retrying up to three times.
		/// </summary>
		/// <returns>true if the reader accepted the command, false otherwise.</returns>
		public override bool GetAuth()
		{
			int iCounter = 0;
			string reply;

			while(iCounter < 3)
			{
				iCounter++;
				if(iCounter > 1)
					Thread.Sleep(500);

				// A failed send ends the attempts at once; only a reply without OK is retried.
				if (!_connection.Command("auth 4500\r", 2000, out reply, 100))
					return false;
				if (reply.Trim().StartsWith("OK"))
					return true;
			}

			return false;
		}
		#endregion

		#region IReaderConfig

		/// <summary>
		/// A failed command returns the boxed bool false, while a reply with fewer than six fields
		/// gives null.
		/// </summary>
		public override object CurrentFileID()
		{
			string reply;
			if (!_connection.Command("read_headers selected\r", 500, out reply, 250))
				return false;
			string[] parts = reply.Trim().Split(',');
			if (parts.Length >= 6)
				return parts[0];
			return null;
		}

		/// <summary>
		/// Lines are split on CR after the trailing "OK" is removed. Field 2 is parsed as the
		/// animal count, and int.Parse throws on a non-number. Field 3 loses its first and last
		/// characters, its quotes, to give the file name. Fields 5 to 8 become user fields cut to
		/// three characters. Failures call connection_error before throwing, and file_cache is
		/// cleared only after a successful listing.
		/// </summary>
		public override ReaderFile[] GetFileList()
		{
			string reply;
			string cmd = "read_headers";
			if (old_sessions.Value == true)
				cmd += " cleared";
			if (!_connection.Command(cmd + "\r", 500, out reply, 250))
			{
				connection_error();
				throw new Exception("Failed to send command");
			}
			reply = reply.Trim();
			if (!reply.EndsWith("OK"))
			{
				connection_error();
				throw new Exception("Response to command was incomplete");
			}
			reply = reply.Remove(reply.Length - 2).Trim();
			List<ReaderFile> sessions = new List<ReaderFile>();
			string[] lines = reply.Split('\r');
			foreach (string line in lines)
			{
				string[] parts = line.Trim().Split(',');
				// Lines with fewer than 6 fields are skipped; fields 5 to 8 that a line lacks are
				// empty.
				if (parts.Length >= 6)
				{
					int animals = int.Parse(parts[2]);
					string filename = parts[3].Substring(1, parts[3].Length - 2);
					string[] fields = new string[4];
					for (int index = 0; index < 4; ++index)
					{
						fields[index] = 5 + index < parts.Length ? parts[5 + index] : "";
						fields[index] = fields[index].Trim('"');
						if (fields[index].Length > 3)
						{
							fields[index] = fields[index].Remove(3);
						}
					}

					sessions.Add(new ReaderFile(filename, parts[0].Trim(), null, animals, fields));
				}
			}
			file_cache.Clear();
			return sessions.ToArray();
		}

		#endregion

		#region IReaderDeleteFile

		/// <summary>
		/// Delete the specified file on the Dorlavia reader.
		/// </summary>
		public bool DeleteFile(ReaderFile file)
		{
			string reply;
			string cmd = "clear_session " + file.ID.ToString() + "\r";

			// Only a send failure calls connection_error; a reply without OK returns false
			// quietly.
			if (!_connection.Command(cmd, 500, out reply, 250))
			{
				connection_error();
				return false;
			}
			reply = reply.Trim();
			if (!reply.StartsWith("OK"))
				return false;
			return true;
		}

		/// <summary>
		/// Delete all files on the Dorlavia reader.
		/// </summary>
		public override bool ClearMemory()
		{
			string reply;
			// Clearing everything allows 10 s, against 500 ms for one session.
			if (!_connection.Command("clear_session all\r", 10000, out reply, 250))
			{
				connection_error();
				return false;
			}

			reply = reply.Trim();
			if (!reply.StartsWith("OK"))
				return false;


			return true;
		}
		#endregion

		#region IReaderSessionUpload
			public override int UploadUserfieldsMax { get {return 4;} }
			public override int UploadFilenameMaxLength { get { return 12; } }
			public override bool CanCompareSessions { get { return true; } }
		#endregion

		#region protocol methods


		/// <summary>
		/// Each field is cut or right-padded with spaces to exactly three characters, so "AB"
		/// becomes "AB " and "ABCD" becomes "ABC". On an OK(...) reply the text inside the
		/// parentheses is returned; a failed send or any other reply throws.
		/// </summary>
		protected override string write_session_header(string SessionName, string[] Fields)
		{
			string cmd = "write_header 0,\"" + SessionName + "\"";
			string reply;
			for (int index = 0; Fields != null && index < Fields.Length; ++index)
			{
				string fval = Fields[index];
				if (fval.Length > 3)
					fval = fval.Substring(0, 3);
				else if (fval.Length < 3)
					fval = fval.PadRight(3, ' ');

				cmd += ",";
				cmd += "\"" + fval + "\"";
			}
			if (!_connection.Command(cmd + "\r", 1000, out reply, 100))
				throw new Exception("write_header command failed");

			reply = reply.Trim();
			Console.WriteLine("xCreateHeader result is " + reply);
			if (reply.StartsWith("OK(") && reply.EndsWith(")"))
			{
				return reply.Substring(3, reply.Length - 4);
			}
			else
				throw new Exception("write_header response error");
		}	

		#endregion

		#region IReaderSessionCompare
		/// <summary>
		/// Selects the session with variable 22, then sets variable 25 to 2 for Found, 3 for
		/// NotFound and 4 otherwise. It stops with false at the first failure. The cast needs
		/// file_id to be a string.
		/// </summary>
		public override bool CompareSession(object file_id, CompareAction alert)
		{
			string reply;

			if (!this._connection.Command("vw 22 " + (string)file_id + "\r", 500, out reply, 250))
				return false;
			if (!reply.Trim().StartsWith("OK"))
				return false;

			string buildCommand = "vw 25 ";
			switch (alert)
			{
				case CompareAction.None: 
				default:
					buildCommand += "4"; 
					break;
				case CompareAction.Found: 
					buildCommand += "2";
					break;
				case CompareAction.NotFound: 
					buildCommand += "3";
					break;
			}
			if (!this._connection.Command(buildCommand + "\r", 500, out reply, 250))
				return false;
			if (!reply.Trim().StartsWith("OK"))
				return false;

			return true;
		}
		#endregion

		#region IReaderClock methods

		/// <summary>
		/// Gets/retrieves the real time clock from the reader.
		/// </summary>
		/// <param name="dt">Will return the clock value if the call succeeds.</param>
		/// <returns>true if successful, false otherwise.</returns>
		/// <remarks>This method first calls the auth(4500) command, and then
		/// uses the time command to get the date and time.</remarks>
		public bool GetClock(ref DateTime dt)
		{
			if (!GetAuth())
				return false;
			string reply;
			if (!_connection.Command("time\r", 100, out reply, 250))
				return false;
			if (!reply.StartsWith("OK"))
				return false;
			// Splitting on colon, space, dot and parentheses puts hour, minute and
			// seconds-with-suffix in parts 1 to 3, and day, month and year in parts 4 to 6, as the
			// DateTime call reads them.
			char[] separators = { ':', ' ', '.', '(', ')' };
			string[] parts = reply.Split(separators);
			// Converts a 12-hour reply to 24 hours: 3 PM becomes 15, 12 PM stays 12 and 12 AM
			// becomes 0.
			if (parts[3].Contains("PM"))
			{
				int time = int.Parse(parts[1]);
				time += 12;
				if (time == 24)
					time = 12;
				parts[1] = time.ToString();
			}
			else if (parts[1] == "12")
				parts[1] = "0";
			// Keeps the two seconds digits, dropping the AM or PM suffix.
			parts[3] = parts[3].Substring(0, 2);
			dt = new DateTime(int.Parse(parts[6]), int.Parse(parts[5]), int.Parse(parts[4]),
				int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]));
			return true;
		}

		/// <summary>
		/// Sets the real time clock on the reader.
		/// </summary>
		/// <param name="dt">The clock value to set on the reader.</param>
		/// <returns>true if successful, false otherwise.</returns>
		/// <remarks>This method first calls the auth(4500) command, and then uses
		/// the time_set command to set the reader's clock to the given value.</remarks>
		public bool SetClock(DateTime dt)
		{
			if (!GetAuth())
				return false;
			// Subtraction ignores dt's Kind, so dt is counted as if it were UTC, and the uint cast
			// drops fractions: 90.7 seconds after the epoch becomes 90.
			DateTime t1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			uint sec = (uint)(dt - t1970).TotalSeconds;
			string reply;
			if (!_connection.Command("time_set(" + sec.ToString() + ")\r", 500, out reply, 250))
				return false;
			if (!reply.StartsWith("OK"))
				return false;
			return true;
		}

		/// <summary>
		/// Gives the same seconds count that SetClock sends.
		/// </summary>
		protected override string dorlavia_upload_timestamp_format(DateTime dt)
		{
			DateTime t1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			uint sec = (uint)(dt - t1970).TotalSeconds;
			return sec.ToString();
		}
		#endregion

		#region IReaderRemote methods

		public bool RemoteConnected { get { return _is_remote_connected; } }

		/// <summary>
		/// Always sends three ESC characters and CR, then clears the flag, so a null address only
		/// drops the link. With an address it authenticates, sends rc with a 5 s timeout, and sets
		/// the flag only on "OK(Connected)".
		/// </summary>
		public bool RemoteConnect(byte? address)
		{
			if (!_connection.Send(new string(Convert.ToChar(0x1b), 3) + "\r"))
				return false;
			_is_remote_connected = false;
			if (address != null)
			{
				if (!GetAuth())
					return false;
				string reply;
				if (!_connection.Command("rc " + address.Value + "\r", 5000, out reply, 250))
					return false;
				if (!reply.Trim().StartsWith("OK(Connected)"))
					return false;
				_is_remote_connected = true;
			}
			return true;
		}
		#endregion

		#region IConfigSettings methods

		/// <summary>
		/// Loads variables on first use, then returns regrouped copies of only those whose ID is in
		/// basic_var_ids.
		/// </summary>
		public override IList<IConfigVariable> GetBasicVariables()
		{
			if (vars == null || vars.Count < 1)
				GetVariables();

			List<IConfigVariable> RetVal = new List<IConfigVariable>();
			foreach (DorlaviaConfigVariable av in vars)
			{
				if (basic_var_ids.Contains(av.ID))
					RetVal.Add(DorlaviaConfigVariable.CopyToGroup(av, "Reader Settings"));
			}
			return RetVal;

		}


		/// <summary>
		/// Each entry maps a format to one or more commands separated by commas, which ApplyFormat
		/// sends in order. FactoryDefaults_9030 and 9060 share one command.
		/// </summary>
		private static Dorlavia9000PredefinedConfigVars [] format_vars = new Dorlavia9000PredefinedConfigVars[]{
			new Dorlavia9000PredefinedConfigVars() { format = PredefinedConfigs.FactoryDefaults_6000, comm_str = "load_defaults ns"}, 
			new Dorlavia9000PredefinedConfigVars() { format = PredefinedConfigs.FactoryDefaults_8030, comm_str = "load_defaults nde"}, 
			new Dorlavia9000PredefinedConfigVars() { format = PredefinedConfigs.FactoryDefaults_9030, comm_str = "load_defaults de"}, 
			new Dorlavia9000PredefinedConfigVars() { format = PredefinedConfigs.FactoryDefaults_9060, comm_str = "load_defaults de"}, 
			new Dorlavia9000PredefinedConfigVars() { format = PredefinedConfigs._15digit, comm_str = "vw 124 3"},
			new Dorlavia9000PredefinedConfigVars() { format = PredefinedConfigs._16digit, comm_str = "vw 124 4"},
			new Dorlavia9000PredefinedConfigVars() { format = PredefinedConfigs._27digit, comm_str = "vw 124 2"},
			new Dorlavia9000PredefinedConfigVars() { format = PredefinedConfigs._iso_time, comm_str = "vw 124 7"},
			new Dorlavia9000PredefinedConfigVars() { format = PredefinedConfigs._iso_notime, comm_str = "vw 124 6"},
			new Dorlavia9000PredefinedConfigVars() { format = PredefinedConfigs._hex, comm_str = "vw 124 5"},
			new Dorlavia9000PredefinedConfigVars() { format = PredefinedConfigs._computer, comm_str = "vw 95 4"},
			new Dorlavia9000PredefinedConfigVars() { format = PredefinedConfigs._tru_test15, comm_str = "vw 95 4,vw 124 3,vw 29 1"},
			new Dorlavia9000PredefinedConfigVars() { format = PredefinedConfigs._tru_test16, comm_str = "vw 95 4,vw 124 4,vw 29 1"},
			new Dorlavia9000PredefinedConfigVars() { format = PredefinedConfigs._zebra_printer, comm_str = "vw 95 4,vw 124 4,vw 29 1"},
			new Dorlavia9000PredefinedConfigVars() { format = PredefinedConfigs._country_uruguay, comm_str = "vw 124 3"},
			new Dorlavia9000PredefinedConfigVars() { format = PredefinedConfigs._country_us, comm_str = "vw 124 3"},
		};


		internal class Dorlavia9000PredefinedConfigVars
		{
			public ConfigIdCodeFormat format;
			public string comm_str;
		}


		/// <summary>
		/// Gets the avaialbable predefined formats.
		/// </summary>
		public override ConfigIdCodeFormat[] GetAvailableFormats()
		{
			return new ConfigIdCodeFormat[]
			  { PredefinedConfigs.FactoryDefaults_6000, 
				PredefinedConfigs.FactoryDefaults_8030, 
				PredefinedConfigs.FactoryDefaults_9030,
				PredefinedConfigs.FactoryDefaults_9060,
				PredefinedConfigs._15digit,
				PredefinedConfigs._16digit,
				PredefinedConfigs._27digit,
				PredefinedConfigs._iso_time,
				PredefinedConfigs._iso_notime,
				PredefinedConfigs._hex,
				PredefinedConfigs._computer,
				PredefinedConfigs._tru_test15,
				PredefinedConfigs._tru_test16,
				PredefinedConfigs._zebra_printer,
				PredefinedConfigs._country_uruguay,
				PredefinedConfigs._country_us,
			  };
		}

		/// <summary>
		/// Apply the current predefined format to the Dorlavia.
		/// </summary>
		public override bool ApplyFormat(ConfigIdCodeFormat id)
		{
			// A format missing from this table returns false before anything is sent.
			string[] comms = null;
			foreach (Dorlavia9000PredefinedConfigVars var in format_vars)
				if (var.format == id)
					comms = var.comm_str.Split(',');

			if (comms == null)
				return false;

			string reply = "";
			// Stops at the first failed or non-OK command, leaving the format's earlier commands
			// applied.
			foreach (string comm in comms)
			{
				reply = "";
				if (!_connection.Command(comm + "\r", 5000, out reply, 250))
					return false;
				if (!reply.StartsWith("OK"))
					return false;
			}
			return true;
		}
		#endregion

		#region IReaderTasks
		public override ReaderProtocol.Task[] ReaderTasks()
		{
			return new ReaderProtocol.Task[] {
				new ActionTask(new ReaderProtocol.CustomTaskDel(dorlavia_format), "Format File System", 
					"Formatting the file system will delete ALL sessions, and make them not recoverable.")
				, new InformationTask(this.get_reader_info, "Reader Information", "")
				, old_sessions
			};
		}

		/// <summary>
		/// Sends reboot without waiting for a reply, then pauses 2 s.
		/// </summary>
		private void dorlavia_format()
		{
			this.format_filesystem("vf\r");

			this._connection.Send("reboot\r");

			this.send_task_message("Rebooting the reader...");
			Thread.Sleep(2000);
		}
		#endregion

		#region Reprogramming
		/// <summary>
		/// The firmware updater is always offered; the RFM updater only when the major version is
		/// "06".
		/// </summary>
		public override IReaderReprogram[] Updateables()
		{
			List<IReaderReprogram> result = new List<IReaderReprogram>();
			result.Add(new Dorlavia9000SWUpdate(this));
			if (MajorSoftwareVersion == "06")
				result.Add(new Dorlavia9000RFMUpdate(this));

			return result.ToArray();
		}

		/// <summary>
		/// No reply is read; Dorlavia9000SWUpdate waits one second after this before disconnecting.
		/// </summary>
		public void EnterBootloader()
		{
			_connection.Send("boot\r");
		}
		#endregion

	}


}
