using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GarlaFen;
using PetReader_SW;
using Xunit;

namespace Tests
{
	[Collection("App")]
	public class ReaderSettingsWindowTests
	{
		// Opened as the main window opens it, but without blocking the test.
		static frmReaderSettings OpenSettings()
		{
			frmReaderSettings form = new frmReaderSettings();
			form.Shown += (s, a) => form.Loaded();
			form.Show();
			return form;
		}

		// Answers each message box shown while the timer runs, keeping its caption.
		static Timer AnswerMessages(List<string> captions)
		{
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
				{
					captions.Add(box.Text);
					box.Close();
				}
			};
			timer.Start();
			return timer;
		}

		// J3: Apply writes exactly the two changed values; an out-of-range entry is flagged and not written.
		[Fact]
		public void J3_ApplyWritesOnlyTheChangedValidEntries()
		{
			using (new SimulatedReader("gprplus", "COM303"))
			{
				Assert.True(ReaderManager.Instance.TestNewConnection(new ReaderCom("COM303", 9600)));
				ValbelioGprPlus reader = (ValbelioGprPlus)ReaderManager.Instance.ActiveDevice;
				Dictionary<int, string> before = reader.GetVariables().ToDictionary(v => v.ID, v => v.Value);
				List<string> captions = new List<string>();
				frmReaderSettings form = OpenSettings();
				AppTests.WaitFor(() => form.Controls.Find("338", true).Length > 0);
				AppTests.Find<LabeledBox>(form, "338").Value = "2000";
				Assert.True(AppTests.Find<LabeledBox>(form, "338").Error);
				AppTests.Find<LabeledBox>(form, "92").Value = "5";
				AppTests.Find<LabeledComBox>(form, "331").Value = "2 (Master)";
				using (AnswerMessages(captions))
					AppTests.Find<Button>(form, "btnApplySettings").PerformClick();
				Assert.Equal(2, AppTests.Find<ProgressBar>(form, "progressBar").Maximum);
				form.Close();
				Assert.Equal(new[] { "Errors", Resource_Labels.MessageBoxConfigUpdated_title }, captions);
				Assert.Equal(new[] { "331=2 (Master)", "92=5" }, reader.GetVariables().Where(v => before[v.ID] != v.Value).Select(v => v.ID + "=" + v.Value).OrderBy(x => x));
				ReaderManager.Instance.RemoveDevice();
			}
		}

		// J3: an entry the reader refuses ("+5") is still a change at the next Apply, which sends it again.
		[Fact]
		public void J3_RefusedEntryIsSentAgain()
		{
			using (new SimulatedReader("gprplus", "COM503"))
			{
				Assert.True(ReaderManager.Instance.TestNewConnection(new ReaderCom("COM503", 9600)));
				frmReaderSettings form = OpenSettings();
				AppTests.WaitFor(() => form.Controls.Find("92", true).Length > 0);
				AppTests.Find<LabeledBox>(form, "92").Value = "+5";
				Button apply = AppTests.Find<Button>(form, "btnApplySettings");
				apply.PerformClick();
				apply.PerformClick();
				Assert.Equal(1, AppTests.Find<ProgressBar>(form, "progressBar").Maximum);
				form.Close();
				ReaderManager.Instance.RemoveDevice();
			}
		}

		// J3: a byte array entry is whole bytes: an odd number of hex digits is flagged, not taken as a change.
		[Fact]
		public void J3_OddHexDigitsAreFlagged()
		{
			ConfigUI ui = new ConfigUI(new DorlaviaConfigVariable("400\t1.1.1\t6\t2\t8\tKey\t0011"));
			LabeledBox box = (LabeledBox)ui.InputControl;
			box.Value = "00112";
			Assert.True(box.Error);
			Assert.False(ui.Modified);
			box.Value = "001122";
			Assert.True(ui.Modified);
		}

		// J3: the Format task runs from its button, and its messages do not hold it: with "Formatting..." left
		// open past the reader's 10 s ping, it still ends in "Format complete", each message shown once, in order.
		[Fact]
		public void J3_TaskMessagesDoNotHoldTheTask()
		{
			using (new SimulatedReader("gprplus", "COM304"))
			{
				Assert.True(ReaderManager.Instance.TestNewConnection(new ReaderCom("COM304", 9600)));
				List<string> shown = new List<string>();
				HashSet<Form> confirmed = new HashSet<Form>();
				Stopwatch open = new Stopwatch();
				frmReaderSettings form = OpenSettings();
				AppTests.WaitFor(() => form.Controls.Find("338", true).Length > 0);
				using (Timer timer = new Timer { Interval = 100 })
				{
					timer.Tick += (s, e) =>
					{
						foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
						{
							string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
							if (box.Text == "Format File System")
							{
								if (confirmed.Add(box))
									box.BeginInvoke(new MethodInvoker(() => box.DialogResult = DialogResult.Yes));
							}
							else
							{
								if (text == "Formatting..." && !open.IsRunning)
									open.Start();
								if (text != "Formatting..." || open.Elapsed.TotalSeconds > 11)
								{
									shown.Add(text);
									box.Close();
								}
							}
						}
					};
					timer.Start();
					AppTests.Find<FlowLayoutPanel>(form, "flowLayoutPanelTasks").Controls.OfType<Button>().Single(b => b.Text == "Format File System").PerformClick();
					AppTests.WaitFor(() => shown.Count == 3);
				}
				Assert.Equal(new[] { "Starting format...", "Formatting...", "Format complete" }, shown);
				form.Close();
				ReaderManager.Instance.RemoveDevice();
			}
		}

		// J4: a reader on its USB port gets its Update button, whose part runs the bootloader dialog and returns
		// its result; closing the window then, with no reader, connects the last link again.
		[Theory]
		[InlineData("COM300", typeof(ValbelioGprPlus))]
		[InlineData("COM301", typeof(ValbelioAFX100))]
		public void J4_UsbReaderUpdatesThroughTheBootloader(string port, Type type)
		{
			string image = Path.GetTempFileName();
			File.WriteAllText(image, ":00000001FF\n");
			frmMain main = new frmMain();
			main.Show();
			TextBox status = AppTests.Find<TextBox>(main, "txtStatus");
			string connected = LangManager.GetLabel("msgConnected");
			AppTests.Find<ComboBox>(main, "cmbPorts").SelectedItem = port;
			AppTests.Find<Button>(main, "btnConnect").PerformClick();
			AppTests.WaitFor(() => status.Text.Contains(connected));
			Assert.IsType(type, ReaderManager.Instance.ActiveDevice);
			frmReaderSettings form = OpenSettings();
			AppTests.WaitFor(() => form.Controls.Find("4", true).Length > 0);
			Button update = AppTests.Find<FlowLayoutPanel>(form, "flowLayoutPanelTasks").Controls.OfType<Button>().Single(b => b.Tag is IReaderReprogram);
			Assert.True(((IReaderReprogram)update.Tag).StartReprogram(image));
			Assert.Null(ReaderManager.Instance.ActiveDevice);
			form.Close();
			AppTests.WaitFor(() => status.Text.LastIndexOf(connected) > status.Text.IndexOf(connected));
			Assert.IsType(type, ReaderManager.Instance.ActiveDevice);
			Assert.Single(ReaderManager.Instance.ActiveDevice.Updateables());
			ReaderManager.Instance.RemoveDevice();
			main.Close();
			File.Delete(image);
		}
	}
}
