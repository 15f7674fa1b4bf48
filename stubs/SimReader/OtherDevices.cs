// Stand-ins for the readers with their own protocols: Stocky, the legacy one-letter protocol
// (RS320, AFX-100) and HPR (HPR reader and HPR logger, text plus binary file packets).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SimReader
{
	class StockyDevice : Device
	{
		public StockyDevice(Options o) : base(o) { }

		protected override bool Step(List<byte> input)
		{
			string c = TakeLine(input);
			if (c == null)
				return false;
			if (c == "id")
				Reply("UNITID(STOCKYV2)");
			else if (c == "V")
				Reply("V " + (Opt.Fw ?? "02.01.03.04a"));
			else if (c == "SA")
				Reply(Live.Any() ? string.Join("\r", Live.Select(s => "Session " + s.Id + string.Concat(s.Tags.Select(t => "\r" + t)))) : "Session 1");
			else if (c == "CA")
			{
				sessions.Clear();
				Reply("OK");
			}
			else
				Reply("ERR");
			return true;
		}
	}

	class LegacyDevice : Device
	{
		const int Capacity = 500;
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		readonly bool afx;

		public LegacyDevice(Options o) : base(o)
		{
			afx = o.Model == "afx100";
			LoadVars("4|-|2|0|1|Buzzer|1\n200|-|2|0|1|Vibrator|1\n201|-|2|0|1|Keypad|0\n202|-|2|0|3|Language|0\n203|-|2|0|1|Wireless Sync|0\n"
				+ "204|-|2|0|2|ID Code Format|0\n205|-|2|0|1|Temperature Transmission|0\n206|-|2|0|1|Temperature Unit|1");
		}

		string Model { get { return afx ? "Valbelio AFX-100" : "Valbelio Stick Reader"; } }
		string Fw { get { return Opt.Fw ?? (afx ? "1.02" : "2.04"); } }

		// Lines "G" sends: each session's tags, then 000 000000000000 to close it.
		List<string> Memory()
		{
			return Live.SelectMany(s => s.Tags.Select(t => t + " " + t.Time.ToString("yyMMddHHmmss") + string.Concat(t.Fields.Select(f => "," + f)))
				.Concat(new[] { "000 000000000000" })).ToList();
		}

		protected override bool Step(List<byte> input)
		{
			char first = (char)input[0];
			if ("lf".IndexOf(first) >= 0 || (afx ? "dt" : "n").IndexOf(first) >= 0)
			{
				input.RemoveAt(0);
				int lines = Memory().Count;
				Reply(first == 'l' ? "L-" + lines.ToString("D4") : first == 'f' ? "F-" + (Capacity - lines).ToString("D4")
					: first == 'n' ? "N-" + (Opt.Name ?? "HD") : first == 'd' ? Now.ToString("'D-'yy/MM/dd", Inv) : Now.ToString("'T-'HH:mm:ss", Inv));
				return true;
			}
			string c = TakeLine(input);
			if (c == null)
				return false;
			Var v;
			if (c == "V")
				Reply(afx ? Model + " V" + Fw : "*" + Model + "*" + Opt.Serial + "*" + Fw);
			else if (c == "P")
				Reply("*" + Model + "\r*SW-V" + Fw + "\r*HW-V" + (Opt.Hw ?? "2.0"));
			else if (c == "G")
				Program.Send(string.Concat(Memory().Select(l => l + "\r\n")));
			else if (c == "C")
			{
				sessions.Clear();
				Reply("OK");
			}
			else if (afx && c == "+Serial")
				Program.Send("-" + Opt.Serial);
			else if (afx && c.StartsWith("D") && c.Length == 7)
			{
				SetClock(DateTime.ParseExact(c.Substring(1), "yyMMdd", Inv) + Now.TimeOfDay);
				Reply(Now.ToString("'D-'yy/MM/dd", Inv));
			}
			else if (afx && c.StartsWith("T") && c.Length == 7)
			{
				SetClock(Now.Date + DateTime.ParseExact(c.Substring(1), "HHmmss", Inv).TimeOfDay);
				Reply(Now.ToString("'T-'HH:mm:ss", Inv));
			}
			else if (afx && c.StartsWith("+vr ") && (v = GetVar(c.Substring(4))) != null)
				Reply("OK(" + v.Value + ")");
			else if (afx && c.StartsWith("+vw ") && (v = GetVar(c.Split(' ')[1])) != null && v.Write(c.Split(' ')[2]))
				Reply("OK");
			else if (afx && c == "+Default")
			{
				LoadDefaults();
				Reply("OK");
			}
			else if (afx && c == ">Boot")
				Bootloader("04D8 FBCA");
			else
				Reply("ERR");
			return true;
		}
	}

	class HprDevice : Device
	{
		readonly bool logger;
		bool askedErase;
		byte[] download;
		List<byte> upload;
		byte[] names;
		DateTime namesTime;

		public HprDevice(Options o) : base(o)
		{
			logger = o.Model == "hprlogger";
		}

		static byte[] U32(long x)
		{
			return BitConverter.GetBytes((uint)x);
		}

		static byte[] Packet(string head, params byte[][] parts)
		{
			List<byte> p = new List<byte> { 0 };
			p.AddRange(Encoding.ASCII.GetBytes(head));
			foreach (byte[] part in parts)
				p.AddRange(part);
			return p.ToArray();
		}

		static byte[] Name(string name)
		{
			return Encoding.ASCII.GetBytes(name + "\0");
		}

		byte[] Csv(Session s)
		{
			StringBuilder csv = new StringBuilder("Tag,Time" + string.Concat(s.FieldNames.Select(f => "," + f)) + "\r\n");
			foreach (Tag t in s.Tags)
				csv.Append(t + "," + t.Time.ToString("yyyy-MM-dd HH:mm:ss") + string.Concat(t.Fields.Select(f => "," + f)) + "\r\n");
			return Encoding.ASCII.GetBytes(csv.ToString());
		}

		protected override bool Step(List<byte> input)
		{
			if (input[0] == 0)
				return Binary(input);
			if (askedErase)
			{
				askedErase = false;
				if (input[0] == 'y')
				{
					input.RemoveAt(0);
					sessions.Clear();
					names = null;
					Reply("OK");
					return true;
				}
			}
			string c = TakeLine(input);
			if (c == null)
				return false;
			if (c == "rut")
				Reply(logger ? "HPR-Logger" : "HPR-Reader");
			else if (c == "rid")
				Reply(Opt.Name ?? "HPR Plus");
			else if (c == "rfv")
				Reply(Opt.Fw ?? "1.0.0");
			else if (c == "fea")
			{
				askedErase = true;
				Reply("Erase all files? (y/n)");
			}
			else
				Reply("ERR");
			return true;
		}

		// Host packets: 00 f l (list), 00 f g t NAME 00 (get), 00 f d c OFFSET (next part), 00 f r NAME 00 (remove),
		// 00 f p NAME 00 (put), 00 f d d N OFFSET CRC DATA (a part of the file put).
		bool Binary(List<byte> input)
		{
			if (input.Count < 3)
				return false;
			string head = Encoding.ASCII.GetString(input.ToArray(), 1, Math.Min(3, input.Count - 1));
			int end = input.IndexOf(0, 1);
			if (head.StartsWith("fl"))
			{
				input.RemoveRange(0, 3);
				List<byte> list = new List<byte>();
				foreach (Session s in Live)
					list.AddRange(logger
						? Packet("la", U32(Csv(s).Length), U32(s.Tags.Count), Name(s.Name))
						: Packet("lt", Name(s.Name), new byte[8], BitConverter.GetBytes((long)(s.Created - new DateTime(1970, 1, 1)).TotalMilliseconds), new byte[16],
							BitConverter.GetBytes((long)s.Tags.Count)));
				if (names != null)
					list.AddRange(Packet("lf", U32((long)(namesTime - new DateTime(1970, 1, 1)).TotalSeconds), U32(names.Length), Name("names.txt")));
				Program.Send(list.ToArray());
				return true;
			}
			if (head == "fdc" || head == "fdd")
			{
				int need = head == "fdc" ? 8 : input.Count > 4 ? 11 + input[4] : int.MaxValue;
				if (input.Count < need)
					return false;
				byte[] p = input.Take(need).ToArray();
				input.RemoveRange(0, need);
				if (head == "fdc" && download != null)
				{
					uint off = BitConverter.ToUInt32(p, 4);
					int n = (int)Math.Min(64, download.Length - Math.Min(off, download.Length));
					if (n == 0)
						download = null;
					else
						Program.Send(Packet("fdd", U32(off), new[] { (byte)n }, Crc(download, (int)off, n), download.Skip((int)off).Take(n).ToArray()));
				}
				else if (head == "fdd" && upload != null)
				{
					uint off = BitConverter.ToUInt32(p, 5);
					if (p[4] == 0)
					{
						names = upload.ToArray();
						namesTime = Now;
						upload = null;
					}
					else
					{
						if (off == upload.Count && Crc(p, 11, p[4]).SequenceEqual(new[] { p[9], p[10] }))
							upload.AddRange(p.Skip(11));
						Program.Send(Packet("fdc", U32(upload.Count)));
					}
				}
				return true;
			}
			if (end < 0)
				return false;
			int at = head[1] == 'g' ? 4 : 3;
			string name = Encoding.ASCII.GetString(input.ToArray(), at, end - at);
			input.RemoveRange(0, end + 1);
			if (head == "fgt")
			{
				Session s = Live.FirstOrDefault(x => x.Name == name);
				download = name == "names.txt" ? names : s == null ? null : Csv(s);
				Program.Send(Packet("fds", U32(download == null ? 0 : download.Length)));
			}
			else if (head.StartsWith("fr"))
			{
				if (name == "names.txt")
					names = null;
				foreach (Session s in Live.Where(x => x.Name == name))
					s.Cleared = true;
			}
			else if (head.StartsWith("fp"))
			{
				upload = new List<byte>();
				Program.Send(Packet("fdc", U32(0)));
			}
			return true;
		}

		static byte[] Crc(byte[] data, int offset, int length)
		{
			ushort crc = 0xFFFF;
			for (int i = offset; i < offset + length; i++)
			{
				crc ^= (ushort)(data[i] << 8);
				for (int bit = 0; bit < 8; bit++)
					crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
			}
			return new[] { (byte)crc, (byte)(crc >> 8) };
		}
	}
}
