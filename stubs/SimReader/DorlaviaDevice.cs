// Stand-in for the readers that speak the Dorlavia text protocol: Dorlavia 9000, RS420, GPR+, LPR.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace SimReader
{
	class DorlaviaDevice : Device
	{
		const string Table = @"
0|1.1|5|0|0|Reader Settings|-
1|1.1.1|2|0|3|Results Output Signals|1
4|1.1.2|1|0|1|Buzzer|1
16|1.1.3|2|0|255|Setting 16|0
92|1.1.4|2|0|255|Setting 92|0
300|1.1.5|7|1|4|Language|1 (English)|1=English;2=Francais;3=Espanol;4=Portugues
301|1.1.6|3|0|1000|Setting 301|0
306|1.1.7|7|1|2|Clock and Timer|2 (On)|1=Off;2=On
329|1.1.8|4|1200|115200|Serial Baud Rate|9600
332|1.1.9|7|1|2|Indicator Tone Output|2 (On)|1=Off;2=On
333|1.1.10|7|1|3|Indicator Tone Volume|2 (Medium)|1=Low;2=Medium;3=High
336|1.1.11|7|1|3|PC Interface Connection|1 (USB)|1=USB;2=Serial;3=Bluetooth
338|1.1.12|3|0|1000|Setting 338|0
342|1.1.13|2|0|10|Setting 342|0
344|1.1.14|1|0|1|Data Entry|0
0|1.2|5|0|0|Bluetooth Settings|-
303|1.2.1|1|0|1|Bluetooth State|1
309|1.2.2|6|6|6|Bluetooth Peer Device|000000000000
330|1.2.3|10|4|16|Bluetooth PIN Code|""1234""
331|1.2.4|7|1|2|Bluetooth Role|1 (Slave)|1=Slave;2=Master
335|1.2.5|4|1200|115200|Bluetooth Baud Rate|9600
0|1.3|5|0|0|ID Code Settings|-
124|1.3.1|7|1|4|ID Code Format|1 (15 digits)|1=15 digits;2=16 digits;3=ISO 24631-6;4=ISO 24631-6 with timestamp
312|1.3.2|2|1|3|Compare Output|1
313|1.3.3|1|0|1|Timestamp|1
";
		const string Table9000 = @"
0|1.1|5|0|0|Reader Settings|-
1|1.1.1|7|0|3|Country|1 (NZ)|0=Default;1=NZ;2=AU;3=US
4|1.1.2|7|1|4|Language|1 (English)|1=English;2=French;3=Spanish;4=Portuguese
95|1.1.3|7|1|4|Output Port|2 (Serial)|1=Bluetooth;2=Serial;3=USB;4=Computer
23|1.1.4|3|0|600|No Tag Timeout|30
24|1.1.5|2|0|10|Voice Level|5
119|1.1.6|10|0|16|Device Name|""NAME""
0|1.2|5|0|0|ID Settings|-
124|1.2.1|7|2|7|ID Code Format|3 (15 Digits)|2=27 Digits;3=15 Digits;4=16 Digits;5=Hex;6=ISO;7=ISO with time
29|1.2.2|1|0|1|Printer|0
22|1.2.3|3|0|999|Compare Session|0
25|1.2.4|7|2|4|Compare Alert|4 (None)|2=Found;3=Not Found;4=None
";
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		static readonly DateTime Epoch = new DateTime(1970, 1, 1);
		readonly bool nine, single;
		readonly string name, unitId, fw, hw, usbIds;

		public DorlaviaDevice(Options o) : base(o)
		{
			nine = o.Model == "dorlavia9000";
			single = o.Model == "gprplus" || o.Model == "lpr";
			name = o.Name ?? (nine ? "Stick" : o.Model == "rs420" ? "RS420" : o.Model == "lpr" ? "LPR" : "GPR+");
			unitId = o.Model == "lpr" ? "LPR" : o.Model == "gprplus" ? "GPR+" : name.StartsWith("EID") ? "EID8500" : name.StartsWith("DTR") ? "DTR5" : "RS420";
			fw = o.Fw ?? (nine ? "06.012" : "1.50");
			hw = o.Hw ?? "E-100";
			usbIds = nine ? null : o.Model == "gprplus" ? "25F7 0001" : "25E5 0001";
			if (nine)
				LoadVars(Table9000.Replace("NAME", name));
			else
				LoadVars(Table + string.Concat(Enumerable.Range(314, 13).Select(i => i + "|1.3." + (i - 310) + "|2|0|9|ID Setting " + i + "|0\n")));
		}

		protected override bool Step(List<byte> input)
		{
			string c = TakeLine(input);
			if (c == null)
				return false;
			int sp = c.IndexOf(' ');
			string word = sp < 0 ? c : c.Substring(0, sp), arg = sp < 0 ? "" : c.Substring(sp + 1).Trim();
			Session s;
			Var v;
			List<string> q = Quoted(arg);
			switch (word)
			{
				case "id": Reply(nine ? "ERR" : "UNITID(" + unitId + ")"); break;
				case "V": Reply(nine ? "02.06.01.012a, 3/14/2015" : "ERR"); break;
				case "v": Reply("V9000 " + fw); break;
				case "i": Program.Send(Opt.Serial); break;
				case "rmv": Reply("2.10"); break;
				case "+++": Reply("OK"); break;
				case "auth": Reply(arg == "4500" ? "OK" : "ERR"); break;
				case "ri": Reply(Lines(new[] { "Model: " + name, "Serial: " + Opt.Serial, "FW version: " + fw, "P/N: " + hw, "Used memory: " + TagCount + "/5000" })); break;
				case "memory": Reply("OK 0 (" + TagCount + "/5000)"); break;
				case "get_current": Reply(Live.Any() ? "OK(" + Live.Last().Id + ")" : "ERR"); break;
				case "read_headers":
					Reply(Lines((arg == "cleared" ? sessions : arg == "selected" ? Live.Reverse().Take(1) : Live).Select(x =>
						x.Id + ",0," + x.Tags.Count + ",\"" + x.Name + "\"," + (long)(x.Created - Epoch).TotalSeconds + ","
						+ string.Join(",", x.FieldNames.Concat(new[] { "", "", "", "" }).Take(4).Select(f => "\"" + f + "\"")))));
					break;
				case "read_headers_date":
					Reply(Lines(Live.Select(x => x.Id + ",0," + x.Tags.Count + ",\"" + x.Name + "\",0," + x.Created.ToString("yyMMddHHmm")
						+ string.Concat(x.FieldNames.Select(f => ",\"" + f + "\"")))));
					break;
				case "read_session": SendSession(arg); break;
				case "clear_session":
					s = Find(arg);
					foreach (Session x in arg == "all" ? Live.ToList() : s == null ? new List<Session>() : new List<Session> { s })
						x.Cleared = true;
					Reply(arg == "all" || s != null ? "OK" : "ERR");
					break;
				case "write_header": Reply("OK(" + NewSession(q[0], q.Skip(1).Select(f => f.Trim()).ToArray()).Id + ")"); break;
				case "write_tag": WriteTag(arg); break;
				case "open_compare": Reply(Find(arg) != null ? "OK" : "ERR"); break;
				case "vt":
					Reply(Lines(vars.SelectMany(x => new[] { x.Id + "\t" + x.Loc + "\t" + x.Type + "\t" + x.Min + "\t" + x.Max + "\t" + x.Name + "\t" + x.Value }
						.Concat(x.Options.Select(o => "0\t" + x.Loc + "." + o.Key + "\t8\t0\t0\t" + o.Value + "\t-")))));
					break;
				case "vr":
					v = GetVar(arg);
					Reply(v == null ? "ERR" : "OK(" + (nine && v.Type == 7 ? "\"" + v.Options[int.Parse(v.Value.Split(' ')[0])] + "\"" : v.Value) + ")");
					break;
				case "vw":
					v = GetVar(arg.Split(' ')[0]);
					Reply(v != null && v.Write(arg.Substring(arg.IndexOf(' ') + 1)) ? "OK" : "ERR");
					break;
				case "load_defaults": LoadDefaults(); Reply("OK"); break;
				case "time": Reply("OK(" + Now.ToString("hh:mm:sstt dd.MM.yyyy", Inv) + ")"); break;
				case "get_date": Reply(Now.ToString("yyMMdd")); break;
				case "get_time": Reply(Now.ToString("HHmmss")); break;
				case "set_date": SetClock(DateTime.ParseExact(arg, "yyMMdd", Inv) + Now.TimeOfDay); Reply("OK"); break;
				case "set_time": SetClock(Now.Date + DateTime.ParseExact(arg, "HHmmss", Inv).TimeOfDay); Reply("OK"); break;
				case "read_profiles": Reply(Lines(profiles.Select((p, i) => (i + 1) + ",\"" + p.Key + "\""))); break;
				case "open_profile":
					foreach (Var x in vars.Where(x => profiles[int.Parse(arg) - 1].Value.ContainsKey(x.Id)))
						x.Value = profiles[int.Parse(arg) - 1].Value[x.Id];
					Reply("OK");
					break;
				case "save_profile":
					string pname = q.FirstOrDefault() ?? "Profile " + (profiles.Count + 1);
					profiles.RemoveAll(p => p.Key == pname);
					profiles.Add(new KeyValuePair<string, Dictionary<int, string>>(pname, vars.Where(x => x.Id != 0).ToDictionary(x => x.Id, x => x.Value)));
					Reply("OK");
					break;
				case "clear_profile": Reply(profiles.RemoveAll(p => p.Key == arg.Trim('"')) > 0 ? "OK" : "ERR"); break;
				case "read_de_headers": Reply(Lines(deLists.Select((d, i) => (i + 1) + ",\"" + d.Name + "\",\"" + d.Short + "\"," + (d.On ? 1 : 0)))); break;
				case "create_de_list": deLists.Add(new DeList { Name = q[0], Short = q[1] }); Reply("OK"); break;
				case "add_de": deLists[int.Parse(arg.Split(' ')[0]) - 1].Items.Add(q[0]); Reply("OK"); break;
				case "read_de_list": Reply(Lines(OneLine(deLists[int.Parse(arg) - 1].Items))); break;
				case "set_de_list":
					for (int i = 0; i < deLists.Count; i++)
						deLists[i].On = arg.Split(' ').Contains((i + 1).ToString());
					Reply("OK");
					break;
				case "clear_de_lists": deLists.Clear(); Reply("OK"); break;
				case "get_session_names": Reply(Lines(OneLine(sessionNames))); break;
				case "add_session_name": sessionNames.Add(q[0]); Reply("OK"); break;
				case "clear_session_names": sessionNames.Clear(); Reply("OK"); break;
				case "bt_addr": Reply(Regex.Replace(Opt.BtAddress, "(..)(?!$)", "$1:")); break;
				case ">bt_reset": Reply("OK"); break;
				// Discovery here does no radio search: after a fixed half-second pause it lists
				// the entries of Opt.BtSee, each split at its first comma into an address and a
				// quoted name. A real Bluetooth discovery instead reports whichever devices answer
				// in range.
				case "bt_discover":
					Reply("Discovering...");
					Thread.Sleep(500);
					Program.Send(string.Concat(Opt.BtSee.Select(d => d.Split(',')[0] + ",\"" + d.Substring(d.IndexOf(',') + 1) + "\"\r\n")) + "OK\r\n");
					break;
				case "fsh_format":
				case "vf":
					sessions.Clear();
					Reply("Formatting...");
					Thread.Sleep(500);
					Reply("Formatted");
					break;
				case "reboot": break;
				case "rc": Reply("OK(Connected)"); break;
				case "boot": Bootloader(usbIds); break;
				default:
					if (c.StartsWith("time_set("))
					{
						SetClock(Epoch.AddSeconds(long.Parse(c.Substring(9).TrimEnd(')'))));
						Reply("OK");
					}
					else if (c.Trim('\x1b').Length > 0)
						Reply("ERR");
					break;
			}
			return true;
		}

		static IEnumerable<string> OneLine(List<string> items)
		{
			return items.Count == 0 ? new string[0] : new[] { string.Join(",", items.Select(x => "\"" + x + "\"")) };
		}

		// "START BINARY", then one record per tag: length, then typed items; a zero length ends it.
		void SendSession(string id)
		{
			List<Tag> tags = single && id == "1" ? Live.SelectMany(x => x.Tags).ToList() : (nine ? sessions : Live).First(x => x.Id.ToString() == id).Tags;
			List<byte> data = new List<byte>(Program.Enc.GetBytes("START BINARY\r\n"));
			int index = 0;
			foreach (Tag t in tags)
			{
				List<byte> r = new List<byte> { 1, (byte)(++index >> 8), (byte)index, 2 };
				for (int i = 7; i >= 0; i--)
					r.Add((byte)(t.Raw >> (8 * i)));
				if (nine)
				{
					uint secs = (uint)(t.Time - Epoch).TotalSeconds;
					r.Add(3);
					for (int i = 3; i >= 0; i--)
						r.Add((byte)(secs >> (8 * i)));
				}
				else
				{
					r.Add(11);
					foreach (int x in new[] { t.Time.Year % 100, t.Time.Month, t.Time.Day, t.Time.Hour, t.Time.Minute, t.Time.Second })
						r.Add((byte)(x / 10 * 16 + x % 10));
				}
				for (int i = 0; i < t.Fields.Length && i < 4; i++)
				{
					r.Add((byte)(5 + i));
					r.AddRange(Program.Enc.GetBytes(t.Fields[i]));
					r.Add(0);
				}
				r.Add(9);
				r.Add(2);
				data.Add((byte)r.Count);
				data.AddRange(r);
			}
			data.Add(0);
			Program.Send(data.ToArray());
		}

		// write_tag SESSION,HEX,TIME,"f1",...,CHECKSUM: the checksum sums the chars up to the last comma.
		void WriteTag(string arg)
		{
			int last = arg.LastIndexOf(',');
			string body = arg.Substring(0, last + 1);
			if (body.Sum(ch => (int)ch).ToString("X4") != arg.Substring(last + 1))
			{
				Reply("ERR");
				return;
			}
			string[] p = body.TrimEnd(',').Split(',');
			ulong raw = Convert.ToUInt64(p[1], 16);
			DateTime t = nine ? Epoch.AddSeconds(long.Parse(p[2])) : DateTime.ParseExact(p[2], "yyMMddHHmmss", Inv);
			(p[0].Length == 0 ? Current : Find(p[0])).Tags.Add(new Tag { Cc = (raw >> 38) & 0x3FF, Id = raw & 0x3FFFFFFFFF, Time = t, Fields = p.Skip(3).Select(f => f.Trim().Trim('"')).ToArray() });
			Reply("OK");
		}
	}
}
