/*
 * Drives the program's main window and its exception handler against simulated readers. AppReaders
 * is shared by every class in the "App" collection: it starts two readers on COM241 and COM242 and
 * two on USB-flagged ports, turns the update check off and clock syncing on, and sets the first
 * two readers' clocks far into the past so that a later connect has to correct them. Find and
 * WaitFor are also used by BluetoothTests, and WaitFor pumps window messages while it polls, so
 * timers and UI callbacks run during a wait.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GarlaFen;
using PetReader_SW;
using PetReader_SW.Properties;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A simulated GPR+ and AFX-100 whose clocks are off, and a GPR+ and AFX-100 on USB ports.
	/// </summary>
	public sealed class AppReaders : IDisposable
	{
		public readonly SimulatedReader Gpr = new SimulatedReader("gprplus", "COM241");
		public readonly SimulatedReader Afx = new SimulatedReader("afx100", "COM242");
		public readonly SimulatedReader GprUsb = new SimulatedReader("gprplus", "COM300", null, null, "--usb");
		public readonly SimulatedReader AfxUsb = new SimulatedReader("afx100", "COM301", null, null, "--usb");

		public AppReaders()
		{
			// Each reader is connected here directly, without ReaderManager, and its clock is set
			// before any window opens; J2 then expects connecting through the window to bring the
			// clock within two minutes of now.
			foreach (ReaderProtocol reader in new ReaderProtocol[] { new ValbelioGprPlus(), new ValbelioAFX100() })
			{
				ReaderCom link = new ReaderCom(reader is ValbelioGprPlus ? "COM241" : "COM242", 9600);
				Assert.True(link.Open() && reader.Connect(link));
				((IReaderClock)reader).SetClock(new DateTime(2001, 1, 1));
				reader.Disconnect();
			}
			// Update_Never keeps the main window from opening the update dialog in every test
			// except J1, which sets the policy itself and then restores it.
			Settings.Default.Application_Update = Update_freq.Update_Never;
			Settings.Default.APP_sync_clock = true;
		}

		public void Dispose()
		{
			Gpr.Dispose();
			Afx.Dispose();
			GprUsb.Dispose();
			AfxUsb.Dispose();
		}
	}

	/// <summary>The program's windows share one reader manager: their tests run one after another.</summary>
	[CollectionDefinition("App")]
	public class AppCollection : ICollectionFixture<AppReaders>
	{
	}

	[Collection("App")]
	public class AppTests
	{
		readonly AppReaders readers;

		public AppTests(AppReaders readers)
		{
			this.readers = readers;
		}

		/// <summary>
		/// Searches all nested controls by name; an absent name throws from the [0] index instead
		/// of returning null.
		/// </summary>
		internal static T Find<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Polls for up to 30 s, with a DoEvents and a 20 ms sleep between checks; the final check
		/// makes a timeout fail the test instead of returning quietly.
		/// </summary>
		internal static void WaitFor(Func<bool> done)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done() && watch.ElapsedMilliseconds < 30000)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			Assert.True(done());
		}

		/// <summary>
		/// The language is saved before the window is built, so the window opens with that saved
		/// setting.
		/// </summary>
		static frmMain Open(string language)
		{
			Settings.Default.Language = language;
			Settings.Default.Save();
			frmMain form = new frmMain();
			form.Show();
			return form;
		}

		// J1: the main window opens in the saved language; a due update check opens the update window and is saved.
		[Fact]
		public void J1_OpensInTheSavedLanguageAndChecksForUpdates()
		{
			// An always-due policy with a last check long past makes the check due as soon as the
			// window opens.
			Settings.Default.Application_Update = Update_freq.Update_Always;
			Settings.Default.Updates_LastCheck = new DateTime(2001, 1, 1);
			bool shown = false;
			using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
			{
				// Runs on the UI thread during WaitFor's DoEvents; an update window is closed only
				// once its OK button is enabled, and that closing is what sets shown.
				timer.Tick += (s, e) =>
				{
					foreach (frmSoftwareUpdate update in Application.OpenForms.OfType<frmSoftwareUpdate>().Where(f => Find<Button>(f, "okButton").Enabled).ToList())
					{
						shown = true;
						update.Close();
					}
				};
				timer.Start();
				using (frmMain form = Open("fr"))
				{
					WaitFor(() => shown);
					Assert.Equal("Connecter", Find<Button>(form, "btnConnect").Text);
				}
			}
			// Reload discards the in-memory values and reads the stored ones, so this checks that
			// the new check time was saved, not only set.
			Settings.Default.Reload();
			Assert.True((DateTime.Now - Settings.Default.Updates_LastCheck).TotalMinutes < 1);
			Settings.Default.Application_Update = Update_freq.Update_Never;
		}

		// J2: each listed reader is tested, shown as active with its clock set, its port saved and reconnected;
		// a port with no reader fails.
		[Fact]
		public void J2_ConnectsListedReadersAndSetsTheirClock()
		{
			using (frmMain form = Open("en"))
			{
				ComboBox ports = Find<ComboBox>(form, "cmbPorts");
				Label active = Find<Label>(form, "lblReader");
				TextBox status = Find<TextBox>(form, "txtStatus");
				foreach (Type type in new[] { typeof(ValbelioGprPlus), typeof(ValbelioAFX100) })
				{
					string port = type == typeof(ValbelioGprPlus) ? "COM241" : "COM242";
					ports.SelectedItem = port;
					Assert.Equal(port, ports.SelectedItem);
					Find<Button>(form, "btnConnect").PerformClick();
					// The active-reader label gaining "(COMn)" marks the connection as finished.
					WaitFor(() => active.Text.Contains("(" + port + ")"));
					ReaderProtocol reader = ReaderManager.Instance.ActiveDevice;
					Assert.IsType(type, reader);
					DateTime clock = DateTime.MinValue;
					Assert.True(((IReaderClock)reader).GetClock(ref clock));
					Assert.True(Math.Abs((clock - DateTime.Now).TotalMinutes) < 2);
					Assert.Contains("Testing " + port, status.Text);
					Assert.Equal(port, Settings.Default.COM_Port);
					// After disconnecting, Reconnect is expected to bring a reader back without
					// any port being chosen again.
					Find<Button>(form, "btnDisconnect").PerformClick();
					Assert.Null(ReaderManager.Instance.ActiveDevice);
					Find<Button>(form, "btnReconnect").PerformClick();
					WaitFor(() => ReaderManager.Instance.ActiveDevice != null);
					Find<Button>(form, "btnDisconnect").PerformClick();
				}
				// With the GPR+ simulator killed, COM241 has no reader, so the connect must fail
				// with the busy text and the label must fall back to its default text.
				readers.Gpr.Kill();
				ports.SelectedItem = "COM241";
				Find<Button>(form, "btnConnect").PerformClick();
				WaitFor(() => status.Text.Contains(LangManager.GetLabel("msgNotConnected")));
				Assert.Contains(Resource_Labels.ConnectionBusy, status.Text);
				Assert.Equal(LangManager.GetLabel("lblReader.Text"), active.Text);
			}
		}

		// An exception that a window's handler leaves to the program is shown with its message.
		[Fact]
		public void UiExceptionIsShown()
		{
			string shown = null;
			using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
			{
				timer.Tick += (s, e) =>
				{
					foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
					{
						shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
						box.Close();
					}
				};
				timer.Start();
				// The handler is private and static, so it is invoked by reflection with a null
				// sender; the timer reads the message box's text from its private msgbox_text
				// field before closing it.
				typeof(Program).GetMethod("Application_ThreadException", BindingFlags.NonPublic | BindingFlags.Static)
					.Invoke(null, new object[] { null, new ThreadExceptionEventArgs(new InvalidOperationException("Port closed")) });
			}
			Assert.Equal("Port closed", shown);
		}

		// J8: a language switch changes the window's texts and is saved.
		[Fact]
		public void J8_LanguageSwitchChangesTextsAndIsSaved()
		{
			using (frmMain form = Open("en"))
			{
				Assert.Equal("No reader connected", Find<Label>(form, "lblReader").Text);
				// Index 2 is expected to be Spanish: the label must change at once and "es" must
				// be saved.
				Find<ComboBox>(form, "cmbLanguage").SelectedIndex = 2;
				Assert.Equal("Ningún lector conectado", Find<Label>(form, "lblReader").Text);
				Settings.Default.Reload();
				Assert.Equal("es", Settings.Default.Language);
			}
		}
	}
}
