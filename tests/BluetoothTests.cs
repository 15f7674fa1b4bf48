/*
 * Tests the Bluetooth pairing and discovery windows against simulated readers. Answer fills every
 * modal dialog other than the owner with the given text, clicks its OK button and adds the
 * dialog's message to the shared shown list, whose count the tests then wait on. The class joins
 * the "App" collection, so it never runs at the same time as the main-window tests that use the
 * same reader manager.
 */
using System;
using System.Collections.Generic;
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
	public class BluetoothTests
	{
		/// <summary>
		/// Static, and shared by every Answer timer; J5 expects it to be empty when it starts, and
		/// the failed-scan test clears it both before and after its wait.
		/// </summary>
		static readonly List<string> shown = new List<string>();

		// Answers each dialog that opens (the PIN box, a message box) with text and OK, keeping its message.
		static Timer Answer(Form owner, string text)
		{
			Timer timer = new Timer { Interval = 200 };
			timer.Tick += (s, e) =>
			{
				foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != owner && f.Modal).ToList())
				{
					foreach (TextBox box in dialog.Controls.OfType<TextBox>())
						box.Text = text;
					// First throws if the dialog has no button labelled OK.
					dialog.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
					// Message boxes keep their text in the private msgbox_text field; other
					// dialogs, such as the PIN box, record their title instead.
					FieldInfo message = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					shown.Add(message == null ? dialog.Text : (string)message.GetValue(dialog));
				}
			};
			timer.Start();
			return timer;
		}

		// J5: a wrong PIN does not pair; the right one gives the device a port, and Connect makes the reader active.
		[Fact]
		public void J5_PairsWithThePinAndConnectsOnTheNewPort()
		{
			// The Bluetooth options make the simulator write its Bluetooth file; with no
			// --bt-address, the address is 0018E4 followed by the port's digits padded to six,
			// giving the 0018E4000330 that the finally block removes.
			using (new SimulatedReader("gprplus", "COM330", null, null, "--bt-name", "Collar Reader", "--bt-pin", "4321"))
			using (frmBluetooth form = new frmBluetooth(""))
			{
				try
				{
					form.Show();
					ListView list = AppTests.Find<ListView>(form, "listBlutooth");
					AppTests.WaitFor(() => list.Enabled);
					AppTests.Find<Button>(form, "m_buttDiscovery").PerformClick();
					AppTests.WaitFor(() => list.Enabled && list.Items.Count > 0);
					ListViewItem row = list.Items.Cast<ListViewItem>().First(i => i.Text == "Collar Reader");
					// Setting Selected raises no click, so the private click handler is invoked by
					// reflection to make the form take up the row.
					Action select = () =>
					{
						row.Selected = true;
						typeof(frmBluetooth).GetMethod("listBlutooth_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { list, EventArgs.Empty });
					};
					select();
					using (Answer(form, "9999"))
					{
						AppTests.Find<Button>(form, "m_buttPair").PerformClick();
						// Two dialogs are expected: the PIN box, filled with the wrong PIN, and
						// then the message box reporting the failed pairing, whose text lands in
						// shown[1].
						AppTests.WaitFor(() => shown.Count == 2);
					}
					Assert.Equal(Resource_Labels.MessageBoxBlueTooth_NoPair, shown[1]);
					// The second column holds the assigned port: it stays empty after the failed
					// pairing and is filled after the right PIN.
					Assert.Equal("", row.SubItems[1].Text);
					select();
					using (Answer(form, "4321"))
					{
						AppTests.Find<Button>(form, "m_buttPair").PerformClick();
						AppTests.WaitFor(() => row.SubItems[1].Text != "");
					}
					select();
					AppTests.Find<Button>(form, "m_buttProtocol").PerformClick();
					// The protocol button is expected to close the form and leave a GPR+ active on
					// the newly paired port.
					AppTests.WaitFor(() => form.IsDisposed);
					Assert.IsType<ValbelioGprPlus>(ReaderManager.Instance.ActiveDevice);
					Assert.Equal(row.SubItems[1].Text, ReaderManager.Instance.ActiveDevice.PortName);
				}
				finally
				{
					ReaderManager.Instance.RemoveDevice();
					BlueToothClass.RemoveDevice("0018E4000330");
				}
			}
		}

		// J6: a scan on a reader that has gone gives the discover button back and says why.
		[Fact]
		public void J6_FailedScanGivesTheButtonBack()
		{
			using (new SimulatedReader("gprplus", "COM502"))
			{
				Assert.True(ReaderManager.Instance.TestNewConnection(new ReaderCom("COM502", 9600)));
				using (frmBluetoothDiscovering form = new frmBluetoothDiscovering())
				{
					form.Show();
					// The reader was made active and is now removed, so the scan finds no reader;
					// it must still end with exactly one message and the discover button enabled
					// again.
					ReaderManager.Instance.RemoveDevice();
					Button discover = AppTests.Find<Button>(form, "btBluetoothDiscover");
					shown.Clear();
					using (Answer(form, ""))
					{
						discover.PerformClick();
						AppTests.WaitFor(() => discover.Enabled && shown.Count == 1);
					}
					shown.Clear();
				}
			}
		}

		// J6: pairing a device the reader found makes the reader master of that address, and its name is kept in device_list.xml.
		[Fact]
		public void J6_PairingSetsTheReadersPartnerAndRemembersItsName()
		{
			// _knownDeviceList is a private static cache. Clearing both it and device_list.xml
			// starts the test with no names, and clearing the cache again after pairing makes the
			// later lookup rely on what was saved.
			FieldInfo known = typeof(frmBluetoothDiscovering).GetField("_knownDeviceList", BindingFlags.NonPublic | BindingFlags.Static);
			File.Delete("device_list.xml");
			known.SetValue(null, null);
			using (new SimulatedReader("gprplus", "COM333", null, null, "--bt-see", "00:11:22:33:44:55,Scale"))
			{
				Assert.True(ReaderManager.Instance.TestNewConnection(new ReaderCom("COM333", 9600)));
				ValbelioGprPlus reader = (ValbelioGprPlus)ReaderManager.Instance.ActiveDevice;
				try
				{
					using (frmBluetoothDiscovering form = new frmBluetoothDiscovering())
					{
						form.Show();
						ListView list = AppTests.Find<ListView>(form, "lvDevicesFound");
						AppTests.Find<Button>(form, "btBluetoothDiscover").PerformClick();
						AppTests.WaitFor(() => list.Items.Count == 1);
						list.Items[0].Selected = true;
						AppTests.Find<Button>(form, "btBluetoothPair").PerformClick();
					}
					string role, address;
					// Variable 331 is expected to hold the role and 309 the partner address,
					// written without colons.
					Assert.True(reader.GetVariable(331, out role));
					Assert.True(reader.GetVariable(309, out address));
					Assert.StartsWith("2 (Master", role);
					Assert.Equal("001122334455", address);
					known.SetValue(null, null);
					Assert.Equal("Scale", frmBluetoothDiscovering.KnownDeviceList["00:11:22:33:44:55"]);
				}
				finally
				{
					ReaderManager.Instance.RemoveDevice();
					File.Delete("device_list.xml");
				}
			}
		}
	}
}
