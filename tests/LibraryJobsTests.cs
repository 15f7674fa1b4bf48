/*
 * Tests the reader protocol classes directly over ReaderCom against simulated readers, each test
 * on its own port. Start writes the memory text to PORT.mem, starts the simulator with that file
 * as --memory, and deletes the file once the simulator has been constructed; Open connects a new
 * protocol object of the given type. The default memory holds two sessions, COWS with fields WGT
 * and SEX and two tags, and SHEEP with one tag and no fields, and each model is expected to list
 * and download them in its own way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GarlaFen;
using Xunit;

namespace Tests
{
	public class LibraryJobsTests
	{
		/// <summary>
		/// A session line gives the session name and its field names; each line after it gives a
		/// tag, a timestamp and then the field values.
		/// </summary>
		const string Memory = "session COWS,WGT,SEX\n982 000123456789,2015-03-14 12:30:45,450,F\n982 000123456790,2015-03-14 12:31:00,470,M\n"
			+ "session SHEEP\n982 000123456791,2015-03-15 08:00:00\n";

		/// <summary>
		/// Passing "" as memory gives a reader with no stored sessions.
		/// </summary>
		static SimulatedReader Start(string model, string port, string memory = Memory, params string[] options)
		{
			File.WriteAllText(port + ".mem", memory);
			SimulatedReader sim = new SimulatedReader(model, port, port + ".mem", null, options);
			File.Delete(port + ".mem");
			return sim;
		}

		static ReaderProtocol Open(Type type, string port)
		{
			ReaderCom link = new ReaderCom(port, 9600);
			Assert.True(link.Open());
			ReaderProtocol reader = (ReaderProtocol)Activator.CreateInstance(type);
			Assert.True(reader.Connect(link));
			return reader;
		}

		static T Open<T>(string port) where T : ReaderProtocol
		{
			return (T)Open(typeof(T), port);
		}

		/// <summary>
		/// Renders the file list as Name:Count joined by "|", for example "COWS:2|SHEEP:1"; an
		/// empty list gives "".
		/// </summary>
		static string List(ReaderProtocol reader)
		{
			return string.Join("|", reader.GetFileList().Select(f => f.Name + ":" + f.Count));
		}

		/// <summary>
		/// A tag with no time and no fields gives "982 000123456789" + " " + "" + " " + "", which
		/// Trim turns into "982 000123456789", as in the stocky row.
		/// </summary>
		static string Show(TagRead t)
		{
			return (t.Tag + " " + (t.Timestamp == null ? "" : t.Timestamp.Value.ToString("yyyy-MM-dd HH:mm:ss")) + " " + string.Join(",", t.Fields ?? new string[0])).Trim();
		}

		// L3: list, download (tag, time, fields), current session, delete one, clear all; one row per code path.
		[Theory]
		[InlineData("dorlavia9000", typeof(Dorlavia9000), "COM230", "COWS:2|SHEEP:1", "982 000123456789 2015-03-14 12:30:45 450,F,,", "2", "SHEEP:1", "")]
		[InlineData("rs420", typeof(ValbelioRS420), "COM231", "COWS:2|SHEEP:1", "982 000123456789 2015-03-14 12:30:45 450,F,,", "2", "SHEEP:1", "")]
		[InlineData("gprplus", typeof(ValbelioGprPlus), "COM232", "Session 1:3", "982 000123456789 2015-03-14 12:30:45 450,F,,", "2", "Session 1:1", "Session 1:0")]
		[InlineData("lpr", typeof(ValbelioLpr), "COM233", "Session 1:3", "982 000123456789 2015-03-14 12:30:45 450,F,,", null, null, "Session 1:0")]
		[InlineData("stocky", typeof(DorlaviaStocky), "COM234", "Session 1:2|Session 2:1", "982 000123456789", null, null, "")]
		[InlineData("afx100", typeof(ValbelioAFX100), "COM235", "Session 1:2|Session 2:1", "982 000123456789 2015-03-14 12:30:45 450,F,,", null, null, "")]
		[InlineData("hpr", typeof(HPR), "COM236", "COWS:2|SHEEP:1", "982 000123456789 2015-03-14 12:30:45 450,F", "SHEEP", "SHEEP:1", "")]
		[InlineData("hprlogger", typeof(HPRLogger), "COM237", "COWS:2|SHEEP:1", "982 000123456789 2015-03-14 12:30:45 450,F", "COWS", "SHEEP:1", "")]
		public void L3_StoredSessions(string model, Type type, string port, string list, string firstTag, string current, string afterDelete, string afterClear)
		{
			// Rows differ by model. Dorlavia, RS420 and HPR keep the session names, GPR+ and LPR
			// show a single Session 1, and Stocky and AFX-100 number their sessions. The trailing
			// ",," in firstTag stands for two empty fields after WGT and SEX, which the HPR models
			// leave out. A null current is still asserted, meaning the reader reports no current
			// session; a null afterDelete skips the delete, and an afterClear of "Session 1:0"
			// means the session stays listed with no tags.
			using (Start(model, port))
			{
				ReaderProtocol reader = Open(type, port);
				Assert.Equal(list, List(reader));
				ReaderFile first = reader.GetFileList()[0];
				TagRead[] tags = reader.GetFile(first);
				Assert.Equal(first.Count, tags.Length);
				Assert.Equal(firstTag, Show(tags[0]));
				Assert.Equal(current, reader.CurrentFileID());
				if (afterDelete != null)
				{
					// Only models with an afterDelete are cast to IReaderDeleteFile; for GPR+,
					// deleting the merged session is expected to leave one tag.
					Assert.True(((IReaderDeleteFile)reader).DeleteFile(first));
					Assert.Equal(afterDelete, List(reader));
				}
				Assert.True(reader.ClearMemory());
				Assert.Equal(afterClear, List(reader));
				reader.Disconnect();
			}
		}

		// A reader that answers ERR gives false; an empty session downloads as no tags.
		[Fact]
		public void ErrRepliesFailAndEmptySessionHasNoTags()
		{
			// A session header with no tag lines lists as a file of count 0. Session "99" and
			// variable 999 do not exist, and the reader's ERR reply to each makes the call return
			// false.
			using (Start("rs420", "COM238", "session EMPTY\n"))
			{
				ValbelioRS420 reader = Open<ValbelioRS420>("COM238");
				ReaderFile empty = reader.GetFileList().Single();
				Assert.Equal(0, empty.Count);
				Assert.Empty(reader.GetFile(empty));
				Assert.False(reader.DeleteFile(new ReaderFile("X", "99")));
				Assert.False(reader.CompareSession("99", CompareAction.Found));
				string value = null;
				Assert.False(reader.GetVariable(999, out value));
				reader.Disconnect();
			}
		}

		// A Stocky whose version reply holds no version gives null; a session after an empty one downloads its own tags.
		[Fact]
		public void StockyNoVersionAndSessionAfterAnEmptyOne()
		{
			// Even with --fw given, the Stocky's version reply is expected to carry no version, so
			// SoftwareVersion is null; the empty session is expected to be left out of the list,
			// which therefore holds only HERD with its one tag.
			using (Start("stocky", "COM270", "session EMPTY\nsession HERD\n982 000123456789\n", "--fw", "2.1"))
			{
				DorlaviaStocky reader = Open<DorlaviaStocky>("COM270");
				Assert.Null(reader.SoftwareVersion);
				Assert.Equal("982 000123456789", Show(reader.GetFile(reader.GetFileList().Single()).Single()));
				reader.Disconnect();
			}
		}

		// L4: an uploaded session is held by the reader with its tags, times and fields, and can be compared.
		[Theory]
		[InlineData("dorlavia9000", typeof(Dorlavia9000), "COM250", true)]
		[InlineData("rs420", typeof(ValbelioRS420), "COM251", true)]
		[InlineData("lpr", typeof(ValbelioLpr), "COM252", false)]
		public void L4_UploadDorlavia(string model, Type type, string port, bool compares)
		{
			// The upload goes into an empty memory, so the uploaded session is the last one
			// listed; its downloaded tags gain the same ",," as in L3, and only LPR is expected to
			// fail the compare.
			using (Start(model, port, ""))
			{
				ReaderProtocol reader = Open(type, port);
				IFileUpload upload = (IFileUpload)reader;
				TagRead[] tags = { new TagRead(RFIDTag.FromString("982 000123456789"), new DateTime(2015, 3, 14, 12, 30, 45), new[] { "450", "F" }),
					new TagRead(RFIDTag.FromString("982 000123456790"), new DateTime(2015, 3, 14, 12, 31, 0), new[] { "470", "M" }) };
				object id = upload.UploadFile("HERD", new[] { "WGT", "SEX" }, tags);
				ReaderFile file = reader.GetFileList().Last();
				Assert.Equal(2, file.Count);
				Assert.Equal("982 000123456790 2015-03-14 12:31:00 470,M,,", Show(reader.GetFile(file)[1]));
				Assert.Equal(compares, upload.CompareSession(id, CompareAction.Found));
				reader.Disconnect();
			}
		}

		// L4: HPR readers take the upload as names.txt, in parts the reader checks by CRC; the HPR compares
		// once its file listing holds names.txt.
		[Theory]
		[InlineData("hpr", "COM253", true)]
		[InlineData("hprlogger", "COM254", false)]
		public void L4_UploadHpr(string model, string port, bool compares)
		{
			using (Start(model, port, ""))
			{
				// Before the upload there is no names.txt, so the compare is false. The name
				// passed to UploadFile is not used and the id comes back as names.txt. The tags
				// are "982 00012345678" + i, giving 982 000123456780 to ...782, named Cow 0 to Cow
				// 2, with no time.
				HPR reader = model == "hpr" ? Open<HPR>(port) : Open<HPRLogger>(port);
				Assert.False(reader.CompareSession("names.txt", CompareAction.Found));
				TagRead[] tags = Enumerable.Range(0, 3).Select(i => new TagRead(RFIDTag.FromString("982 00012345678" + i), null, new[] { "Cow " + i })).ToArray();
				object id = reader.UploadFile("ignored", new[] { "NAME" }, tags);
				Assert.Equal("names.txt", id);
				Assert.Equal(compares, reader.CompareSession(id, CompareAction.Found));
				reader.Disconnect();
			}
		}

		// L5: the clock reads back what was set, morning and afternoon.
		[Theory]
		[InlineData("dorlavia9000", typeof(Dorlavia9000), "COM255")]
		[InlineData("rs420", typeof(ValbelioRS420), "COM256")]
		[InlineData("afx100", typeof(ValbelioAFX100), "COM257")]
		public void L5_Clock(string model, Type type, string port)
		{
			using (Start(model, port))
			{
				IReaderClock clock = (IReaderClock)Open(type, port);
				// 00:30 and 15:30 cover both halves of the day; a 15:30 read back as 03:30 would
				// fall outside the window. The read-back may lag the set time by up to 5 s, but
				// may never lead it.
				foreach (DateTime set in new[] { new DateTime(2015, 3, 14, 0, 30, 0), new DateTime(2015, 3, 14, 15, 30, 0) })
				{
					DateTime read = DateTime.MinValue;
					Assert.True(clock.SetClock(set));
					Assert.True(clock.GetClock(ref read));
					Assert.InRange((read - set).TotalSeconds, 0, 5);
				}
				((ReaderProtocol)clock).Disconnect();
			}
		}

		// L6: variables come with groups and options; a write reads back; a format and the defaults set them.
		[Fact]
		public void L6_ConfigurationRS420()
		{
			using (Start("rs420", "COM258", ""))
			{
				ValbelioRS420 reader = Open<ValbelioRS420>("COM258");
				IList<IConfigVariable> vars = reader.GetVariables();
				// 300 is the language variable with its option list (index 4 is Portugues), and
				// 309 is the Bluetooth peer address.
				IConfigVariable lang = vars.Single(v => v.ID == 300), peer = vars.Single(v => v.ID == 309);
				Assert.Equal("Portugues", lang.Options[4]);
				Assert.Equal("Bluetooth Settings|MACAddress|00:00:00:00:00:00", reader.GroupName(peer.Group) + "|" + peer.Type + "|" + peer.Value);
				Assert.Equal(new[] { 1, 306, 329, 332, 333, 336, 303, 309, 330, 331, 335 }, reader.GetBasicVariables().Select(v => v.ID));
				// The language is written as an option number and read back as "2 (Francais)".
				lang.Value = "2";
				Assert.True(reader.SetVariable(lang));
				Assert.Equal("2 (Francais)", reader.GetVariables().Single(v => v.ID == 300).Value);
				string value = null;
				// _16digit is expected to set variable 324 to 4; FactoryDefaults puts 324 back to
				// 0 and the language back to 1 (English).
				Assert.True(reader.ApplyFormat(PredefinedConfigs._16digit) && reader.GetVariable(324, out value));
				Assert.Equal("4", value);
				Assert.True(reader.ApplyFormat(PredefinedConfigs.FactoryDefaults) && reader.GetVariable(324, out value));
				Assert.Equal("1 (English) 0", reader.GetVariables().Single(v => v.ID == 300).Value + " " + value);
				reader.Disconnect();
			}
		}

		// L6: the 9000's basic settings, and a format and its factory defaults as command lists.
		[Fact]
		public void L6_Configuration9000()
		{
			using (Start("dorlavia9000", "COM259", ""))
			{
				Dorlavia9000 reader = Open<Dorlavia9000>("COM259");
				Assert.Equal(new[] { 1, 4, 95, 23, 24, 119 }, reader.GetBasicVariables().Select(v => v.ID));
				string value = null;
				// On the 9000, _tru_test15 sets variable 29 to 1 and FactoryDefaults_6000 sets it
				// back to 0.
				Assert.True(reader.ApplyFormat(PredefinedConfigs._tru_test15) && reader.GetVariable(29, out value));
				Assert.Equal("1", value);
				Assert.True(reader.ApplyFormat(PredefinedConfigs.FactoryDefaults_6000) && reader.GetVariable(29, out value));
				Assert.Equal("0", value);
				reader.Disconnect();
			}
		}

		// L6: the AFX-100's variables are typed by the library, each list's range spans its options; an option is written by number.
		[Fact]
		public void L6_ConfigurationAFX100()
		{
			using (Start("afx100", "COM260", ""))
			{
				ValbelioAFX100 reader = Open<ValbelioAFX100>("COM260");
				Assert.Equal(new[] { 4, 200, 201, 202, 204, 205, 206 }, reader.GetVariables().Select(v => v.ID));
				// Every variable with options must have Max equal to its last option index; three
				// options give a Max of 2.
				Assert.All(reader.GetVariables().Where(v => v.Options != null), v => Assert.Equal(v.Options.Count - 1, v.Max));
				IConfigVariable keypad = reader.GetBasicVariables().Single(v => v.ID == 201);
				Assert.Equal("0 (Right-handed)", keypad.Value);
				// The value is set as the option's label text, and GetVariable then replaces it
				// with the bare number "1".
				keypad.Value = "1 (Left-handed)";
				Assert.True(reader.SetVariable(keypad) && reader.GetVariable(keypad));
				Assert.Equal("1", keypad.Value);
				Assert.True(reader.ApplyFormat(PredefinedConfigs.FactoryDefaults) && reader.GetVariable(keypad));
				Assert.Equal("0", keypad.Value);
				reader.Disconnect();
			}
		}

		// L7: the reader's own Bluetooth address, a reset, and the devices it discovers.
		[Theory]
		[InlineData("gprplus", typeof(ValbelioGprPlus), "COM261")]
		[InlineData("lpr", typeof(ValbelioLpr), "COM262")]
		public void L7_ReaderBluetooth(string model, Type type, string port)
		{
			// --bt-see is given twice, and each one adds a device that the reader reports when it
			// discovers.
			using (Start(model, port, "", "--bt-see", "00:11:22:33:44:55,Scale", "--bt-see", "66:77:88:99:AA:BB,Printer"))
			{
				IReaderBluetooth bt = (IReaderBluetooth)Open(type, port);
				// With no --bt-address, COM261 gives the digits 000261 after the fixed prefix, so
				// the colon form ends in 02:61 and its last digit is port[5].
				Assert.Equal("00:18:E4:00:02:6" + port[5], bt.BluetoothAddress);
				bt.BluetoothReset();
				Assert.Equal("00:11:22:33:44:55=Scale|66:77:88:99:AA:BB=Printer", string.Join("|", bt.BluetoothDiscover().Select(d => d.Key + "=" + d.Value)));
				((ReaderProtocol)bt).Disconnect();
			}
		}

		// L8: data-entry lists, session names and profiles kept by the reader.
		[Fact]
		public void L8_ListsNamesProfiles()
		{
			using (Start("rs420", "COM263", ""))
			{
				ValbelioRS420 reader = Open<ValbelioRS420>("COM263");
				DataEntryList colours = new DataEntryList(1, "Colour", "COL");
				colours.DataEntries.AddRange(new[] { "Red", "Green" });
				// List 1 is created with Red and Green and then gets Blue appended, so the
				// read-back must show all three in that order.
				Assert.True(reader.CreateDataEntryList(colours) && reader.AddDataEntryItem(1, "Blue") && reader.SetActiveDataEntryLists(new[] { 1 }));
				reader.DataEntryEnabled = true;
				Assert.True(reader.DataEntryEnabled);
				DataEntryList read = reader.GetDataEntryListHeaders().Single();
				Assert.Equal("1 Colour COL True Red,Green,Blue", read.Index + " " + read.Name + " " + read.ShortName + " " + read.Active + " " + string.Join(",", reader.ReadDataEntryList(1)));
				Assert.True(reader.CreateDataEntryList(new DataEntryList(2, "Ox", "OX")));
				Assert.Equal("Colour COL|Ox OX", string.Join("|", reader.GetDataEntryListHeaders().Select(h => h.Name + " " + h.ShortName)));
				// Clearing the lists must leave no headers, including the second list, which had
				// no entries.
				Assert.True(reader.ClearDataEntryLists());
				Assert.Empty(reader.GetDataEntryListHeaders());

				Assert.True(reader.AddSessionName("Pen A") && reader.AddSessionName("Pen B"));
				Assert.Equal(new[] { "Pen A", "Pen B" }, reader.GetSessionNames());
				Assert.True(reader.ClearSessionNames());
				Assert.Empty(reader.GetSessionNames());

				// The profile is saved while the language is en and the language is then changed
				// to fr; loading profile "1" by number must bring en back. The list shows the
				// entry as 1,"Summer", and once the profile is deleted the list is null, not
				// empty.
				Assert.True(reader.SaveProfile("Summer"));
				reader.SetLanguage("fr");
				Assert.True(reader.LoadProfile("1"));
				Assert.Equal("en", reader.GetLanguage());
				Assert.Equal(new[] { "1,\"Summer\"" }, reader.GetProfileList());
				Assert.True(reader.DeleteProfile("Summer"));
				Assert.Null(reader.GetProfileList());
				reader.Disconnect();
			}
		}

		// L9: each language the program offers is set on the reader and read back the same.
		[Fact]
		public void L9_Language()
		{
			using (Start("gprplus", "COM264", ""))
			{
				ValbelioGprPlus reader = Open<ValbelioGprPlus>("COM264");
				Assert.Equal("en", reader.GetLanguage());
				// en comes last, so the reader ends in the language it started with.
				foreach (string lang in new[] { "fr", "es", "pt", "en" })
				{
					reader.SetLanguage(lang);
					Assert.Equal(lang, reader.GetLanguage());
				}
				reader.Disconnect();
			}
		}

		// L10: the 9000's tasks; the information task reports through TaskMessage, the option lists cleared sessions.
		// The format task first asks Yes/No in a MessageBox, which no one answers in a test run: it is not run here.
		[Fact]
		public void L10_ReaderTasks()
		{
			using (Start("dorlavia9000", "COM265"))
			{
				Dorlavia9000 reader = Open<Dorlavia9000>("COM265");
				List<string> messages = new List<string>();
				reader.TaskMessage += messages.Add;
				ReaderProtocol.Task[] tasks = reader.ReaderTasks();
				Assert.Equal("Format File System|Reader Information|Download Old Sessions", string.Join("|", tasks.Select(t => t.Name)));
				Assert.IsType<ReaderProtocol.ActionTask>(tasks[0]);
				// GetInformation on the Reader Information task must raise exactly one
				// TaskMessage, which the handler subscribed above collects.
				Assert.Contains("Model: Stick", ((ReaderProtocol.InformationTask)tasks[1]).GetInformation());
				Assert.Equal(new[] { "Getting Reader Information..." }, messages);
				// Deleting COWS leaves only SHEEP; setting the Download Old Sessions option to
				// true is expected to list the cleared COWS again.
				Assert.True(reader.DeleteFile(reader.GetFileList()[0]));
				Assert.Equal("SHEEP:1", List(reader));
				((ReaderProtocol.OptionTask)tasks[2]).Value = true;
				Assert.Equal("COWS:2|SHEEP:1", List(reader));
				reader.Disconnect();
			}
		}

		// L11: the 9000 offers reader and RFM firmware, named by their versions, each with its version order,
		// and hands the released port to the programmers; the reader firmware first sends it to its bootloader.
		[Fact]
		public void L11_Dorlavia9000Updaters()
		{
			using (Start("dorlavia9000", "COM266", ""))
			{
				Dorlavia9000 reader = Open<Dorlavia9000>("COM266");
				IReaderReprogram[] parts = reader.Updateables();
				// The updaters are flattened to name, folder and current version: reader firmware
				// comes first and RFM firmware second.
				Assert.Equal("Reader Firmware|Dorlavia9000-06|06.012|RFM Firmware|Dorlavia2.1|2.10", string.Join("|", parts.SelectMany(p => new[] { p.Name, p.FolderName, p.GetCurrentVersion() })));
				// Reader versions compare 06.013 above 06.012. RFM versions compare by number, so
				// 2.10 sorts above 2.9 and below 2.10.1, where a plain string compare would put
				// 2.10 below 2.9.
				Assert.True(parts[0].VersionComparer().Compare("06.013", "06.012") > 0 && parts[0].VersionComparer().Compare("06.012", "06.013") < 0);
				Assert.True(parts[1].VersionComparer().Compare("2.10", "2.9") > 0 && parts[1].VersionComparer().Compare("2.10", "2.10.1") < 0);
				// A one-line hex file holding only an end-of-file record.
				File.WriteAllText("rfm.hex", ":00000001FF\n");
				IReaderConnection released = reader.Connection;
				// StartReprogram is expected to hand over the port: the reader's Connection
				// becomes null and the old connection is closed.
				parts[1].StartReprogram("rfm.hex");
				Assert.Null(reader.Connection);
				Assert.False(released.Connected);
				reader = Open<Dorlavia9000>("COM266");
				released = reader.Connection;
				// The reader-firmware updater sends the reader to its bootloader, where the
				// simulator drops all input, so a fresh Dorlavia9000 can no longer connect.
				reader.Updateables()[0].StartReprogram("rfm.hex");
				Assert.Null(reader.Connection);
				Assert.False(released.Connected);
				ReaderCom link = new ReaderCom("COM266", 9600);
				Assert.True(link.Open());
				Assert.False(new Dorlavia9000().Connect(link));
			}
		}

		// L11: a Valbelio updater; its bootloader shows in the USB list once the reader has been sent there.
		[Fact]
		public void L11_LprUpdaterAndBootloader()
		{
			using (Start("lpr", "COM267", ""))
			{
				ValbelioLpr reader = Open<ValbelioLpr>("COM267");
				IReaderReprogram firmware = new ValbelioLprSWUpdate(reader);
				Assert.Equal("Firmware|Lpr|1.50", firmware.Name + "|" + firmware.FolderName + "|" + firmware.GetCurrentVersion());
				Assert.True(firmware.VersionComparer().Compare("1.10", "1.9") > 0);
				// ReadyToReprogram stays false until the bootloader's line appears in the USB
				// device list file; the loop waits up to 50 × 100 ms = 5 s for the simulator to
				// write it.
				Assert.False(ValbelioLprSWUpdate.ReadyToReprogram());
				reader.EnterBootloader();
				for (int i = 0; i < 50 && !ValbelioLprSWUpdate.ReadyToReprogram(); i++)
					Thread.Sleep(100);
				Assert.True(ValbelioLprSWUpdate.ReadyToReprogram());
				reader.Disconnect();
			}
		}
	}
}
