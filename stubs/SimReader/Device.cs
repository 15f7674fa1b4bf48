// Stand-in for a reader's memory and settings: stored sessions, configuration variables, clock,
// profiles, data-entry lists, session names. Each protocol family's device derives from Device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SimReader
{
	class Tag
	{
		public ulong Cc, Id;
		public DateTime Time;
		public string[] Fields;

		public ulong Raw { get { return 0x8000000000000000UL | (Cc << 38) | Id; } }
		public override string ToString() { return string.Format("{0:D3} {1:D12}", Cc, Id); }

		public static Tag Parse(string text, DateTime time, string[] fields)
		{
			string d = text.Replace(" ", "");
			if (d.Length < 15 || !d.All(char.IsDigit))
				return null;
			d = d.Substring(d.Length - 15);
			return new Tag { Cc = ulong.Parse(d.Substring(0, 3)), Id = ulong.Parse(d.Substring(3)), Time = time, Fields = fields ?? new string[0] };
		}
	}

	class Session
	{
		public int Id;
		public string Name;
		public string[] FieldNames = new string[0];
		public DateTime Created;
		public bool Cleared;
		public List<Tag> Tags = new List<Tag>();
	}

	class Var
	{
		public int Id, Type;
		public string Loc, Name, Value, Default;
		public long Min, Max;
		public SortedDictionary<int, string> Options = new SortedDictionary<int, string>();

		// Stores a value as the reader would: enumerates as "n (Option)", numbers as digits,
		// byte arrays and MAC addresses as bare hex, strings and times as written.
		public bool Write(string value)
		{
			value = value.Trim();
			if (Type == 6 || Type == 11)
				Value = value.Replace(":", "").ToUpper();
			else if (Type == 9 || Type == 10)
				Value = value;
			else
			{
				Match m = Regex.Match(value.Trim('"'), @"^\d+");
				if (!m.Success || (Type == 7 && !Options.ContainsKey(int.Parse(m.Value))))
					return false;
				Value = Type == 7 ? m.Value + " (" + Options[int.Parse(m.Value)] + ")" : m.Value;
			}
			return true;
		}
	}

	class DeList
	{
		public string Name, Short;
		public bool On;
		public List<string> Items = new List<string>();
	}

	abstract class Device
	{
		public readonly Options Opt;
		protected List<Session> sessions = new List<Session>();
		protected List<Var> vars = new List<Var>();
		protected List<KeyValuePair<string, Dictionary<int, string>>> profiles = new List<KeyValuePair<string, Dictionary<int, string>>>();
		protected List<DeList> deLists = new List<DeList>();
		protected List<string> sessionNames = new List<string>();
		TimeSpan clockOffset;
		public bool InBootloader;

		protected Device(Options opt)
		{
			Opt = opt;
		}

		public DateTime Now { get { return DateTime.Now + clockOffset; } }
		protected void SetClock(DateTime t) { clockOffset = t - DateTime.Now; }

		protected IEnumerable<Session> Live { get { return sessions.Where(s => !s.Cleared); } }
		protected int TagCount { get { return Live.Sum(s => s.Tags.Count); } }

		protected Session NewSession(string name, string[] fields)
		{
			Session s = new Session { Id = sessions.Count == 0 ? 1 : sessions.Max(x => x.Id) + 1, Name = name, FieldNames = fields, Created = Now };
			sessions.Add(s);
			return s;
		}

		protected Session Current
		{
			get { return Live.LastOrDefault() ?? NewSession("Session " + (sessions.Count + 1), new string[0]); }
		}

		protected Session Find(string id)
		{
			return Live.FirstOrDefault(s => s.Id.ToString() == id.Trim() || s.Name == id.Trim());
		}

		// Memory file: "session NAME[,FIELD...]" starts a session; "TAG[,yyyy-MM-dd HH:mm:ss[,VALUE...]]"
		// adds a tag to the last session; blank lines and "#" comments are skipped.
		public void LoadMemory(string path)
		{
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				string[] p = line.Split(',');
				if (line.StartsWith("session "))
				{
					NewSession(p[0].Substring(8).Trim().Trim('"'), p.Skip(1).Select(f => f.Trim()).ToArray());
					continue;
				}
				DateTime t = p.Length > 1 && p[1].Trim().Length > 0 ? DateTime.Parse(p[1], CultureInfo.InvariantCulture) : Now;
				Tag tag = Tag.Parse(p[0], t, p.Skip(2).Select(f => f.Trim()).ToArray());
				if (tag != null)
					Current.Tags.Add(tag);
			}
			foreach (Session s in sessions.Where(s => s.Tags.Count > 0))
				s.Created = s.Tags[0].Time;
		}

		// A live read: sent as it is and kept in the current session when it is a tag.
		public void Scan(string line)
		{
			Tag tag = Tag.Parse(line, Now, null);
			if (tag != null)
				Current.Tags.Add(tag);
			Program.Send(line + "\r\n");
		}

		// Variable table, one per line: id|location|type|min|max|name|value|option;option... (options "n=Name").
		protected void LoadVars(string table)
		{
			foreach (string line in table.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] p = line.Trim().Split('|');
				Var v = new Var { Id = int.Parse(p[0]), Loc = p[1], Type = int.Parse(p[2]), Min = long.Parse(p[3]), Max = long.Parse(p[4]), Name = p[5], Value = p[6], Default = p[6] };
				if (p.Length > 7)
					foreach (string o in p[7].Split(';'))
						v.Options[int.Parse(o.Split('=')[0])] = o.Split('=')[1];
				vars.Add(v);
			}
		}

		protected Var GetVar(string id)
		{
			return vars.FirstOrDefault(v => v.Id != 0 && v.Id.ToString() == id.Trim());
		}

		protected void LoadDefaults()
		{
			foreach (Var v in vars)
				v.Value = v.Default;
		}

		// Answers every complete command waiting in input; a command that fails gets "ERR".
		public void Process(List<byte> input)
		{
			while (!InBootloader && input.Count > 0)
			{
				int before = input.Count;
				try
				{
					if (!Step(input))
						return;
				}
				catch
				{
					Reply("ERR");
					if (input.Count == before)
						input.Clear();
				}
			}
		}

		// Handles the first command in input; false when it is not complete yet.
		protected abstract bool Step(List<byte> input);

		// Takes one command ending in CR off the input (a LF left by the last one is dropped).
		protected static string TakeLine(List<byte> input)
		{
			int end = input.IndexOf((byte)'\r');
			if (end < 0)
				return null;
			string line = Program.Enc.GetString(input.ToArray(), 0, end);
			input.RemoveRange(0, end + 1);
			return line.Trim('\n', ' ');
		}

		protected static void Reply(string text)
		{
			Program.Send(text + "\r");
		}

		protected static string Lines(IEnumerable<string> lines)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string l in lines)
				sb.Append(l).Append('\r');
			return sb.Append("OK").ToString();
		}

		protected static List<string> Quoted(string text)
		{
			return Regex.Matches(text, "\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
		}

		protected void Bootloader(string usbIds)
		{
			InBootloader = true;
			if (usbIds != null)
				Program.AddUsbDevice(usbIds + " HIDClass");
		}
	}
}
