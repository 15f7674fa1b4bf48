using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PetReader_SW;
using PetReader_SW.Properties;
using Xunit;

namespace Tests
{
	[Collection("App")]
	public class SoftwareUpdateTests
	{
		static readonly string firmware = Path.Combine(Application.StartupPath, "firmware");

		// Publishes one version in the firmware folder beside the program, as the update server lays it out.
		static void Publish(string version)
		{
			string folder = Path.Combine(firmware, "PetReaderSW", version);
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "..", "versions.xml"), "<VERSIONS>\n <VERSION>\n  <COMPANY>all</COMPANY>\n  <SWMIN>0.0.0</SWMIN>\n  <NUMBER>"
				+ version + "</NUMBER>\n  <FILE>Setup.exe</FILE>\n  <DETAILS>notes.txt</DETAILS>\n </VERSION>\n</VERSIONS>\n");
			File.Copy("RFMProgrammer.exe", Path.Combine(folder, "Setup.exe"), true);
			File.WriteAllText(Path.Combine(folder, "notes.txt"), "Notes of " + version);
		}

		// Opens the update window from the main window; once its check is done, installs what it offers or closes it.
		static string CheckFromMainWindow(out string downloaded)
		{
			string notes = null, file = null;
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				frmSoftwareUpdate f = Application.OpenForms.OfType<frmSoftwareUpdate>().FirstOrDefault();
				if (f == null || notes != null || !AppTests.Find<Button>(f, "okButton").Enabled)
					return;
				Button install = AppTests.Find<Button>(f, "mU_buttInstall");
				notes = install.Visible ? AppTests.Find<RichTextBox>(f, "release_notes").Text : "";
				f.UpdateDownloaded += (o, a) => file = a.Filename;
				(install.Visible ? install : AppTests.Find<Button>(f, "okButton")).PerformClick();
			};
			Settings.Default.Application_Update = Update_freq.Update_Never;
			using (frmMain form = new frmMain())
			{
				form.Show();
				timer.Start();
				AppTests.Find<Button>(form, "btnUpdate").PerformClick();
				timer.Dispose();
				Assert.Equal(file != null, form.IsDisposed);
			}
			downloaded = file;
			return notes;
		}

		// J7: a newer version is offered with its notes and downloaded for the main window to start; an older one is not offered.
		[Fact]
		public void J7_NewerVersionIsDownloadedAndOlderIsNotOffered()
		{
			try
			{
				string downloaded;
				Publish("9.0.0");
				Assert.Equal("Notes of 9.0.0", CheckFromMainWindow(out downloaded));
				Assert.Equal(File.ReadAllBytes("RFMProgrammer.exe"), File.ReadAllBytes(downloaded));
				Publish("0.9.0");
				Assert.Equal("", CheckFromMainWindow(out downloaded));
				Assert.Null(downloaded);
			}
			finally
			{
				Directory.Delete(firmware, true);
			}
		}

		// J7: a check that ends before its window is shown changes no control until the window's own thread applies its result.
		[Fact]
		public void J7_CheckEndedBeforeShowIsAppliedOnTheWindowThread()
		{
			try
			{
				Publish("9.0.0");
				using (frmSoftwareUpdate form = new frmSoftwareUpdate(new SoftwareUpdater("PetReaderSW", "1.0.0", Comparer<string>.Default), ""))
				{
					((System.Threading.Thread)typeof(frmSoftwareUpdate).GetField("work_thread", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Join();
					Button ok = AppTests.Find<Button>(form, "okButton");
					Assert.False(ok.Enabled);
					form.Show();
					AppTests.WaitFor(() => ok.Enabled);
					Assert.Equal("Notes of 9.0.0", AppTests.Find<RichTextBox>(form, "release_notes").Text);
				}
			}
			finally
			{
				Directory.Delete(firmware, true);
			}
		}

		// J7: a window closed while its download runs hears nothing more of it.
		[Fact]
		public void J7_ClosedWindowIsNotToldOfItsDownload()
		{
			try
			{
				Publish("9.0.0");
				SoftwareUpdater updater = new SoftwareUpdater("PetReaderSW", "1.0.0", Comparer<string>.Default);
				bool done = false, told = false;
				frmSoftwareUpdate form = new frmSoftwareUpdate(updater, "");
				form.UpdateDownloaded += (s, a) => told = true;
				updater.DownloadComplete += (s, a) => { done = true; File.Delete(a.Filename); };
				form.Show();
				form.Close();
				updater.StartDownload(Path.Combine(firmware, "PetReaderSW", "9.0.0", "Setup.exe"));
				AppTests.WaitFor(() => done);
				Application.DoEvents();
				Assert.False(told);
			}
			finally
			{
				Directory.Delete(firmware, true);
			}
		}

		// The start-up check: always, never, and weekly or monthly once that many days have passed since the last check.
		[Fact]
		public void TimeToCheckFollowsTheFrequency()
		{
			var cases = new[] { Tuple.Create(Update_freq.Update_Always, 0, true), Tuple.Create(Update_freq.Update_Never, 400, false),
				Tuple.Create(Update_freq.Update_Weekly, 8, true), Tuple.Create(Update_freq.Update_Weekly, 2, false),
				Tuple.Create(Update_freq.Update_Monthly, 31, true), Tuple.Create(Update_freq.Update_Monthly, 8, false) };
			foreach (var c in cases)
			{
				Settings.Default.Application_Update = c.Item1;
				SoftwareUpdater.UpdateLastCheckDate(DateTime.Now.AddDays(-c.Item2));
				Assert.True(SoftwareUpdater.TimeToCheck() == c.Item3, c.Item1 + " " + c.Item2);
			}
			Settings.Default.Application_Update = Update_freq.Update_Never;
		}
	}
}
