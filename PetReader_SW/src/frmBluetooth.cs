/*
 * Lists Bluetooth readers in a three-column list (name, COM port, address) and works on the
 * selected one: pairing it with a PIN, unpairing it, or testing a connection on its port. All slow
 * work runs on the single BackgroundWorker BGW_Connection. A handler stores a command string in
 * CommCmd and starts the worker. DoWork branches on that string, and RunWorkerCompleted branches
 * on it again to update buttons and the list from e.Result. Clicking a row copies its port and
 * colon-free address into _PortCom and _address, which the pair, unpair and connect steps then
 * read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using GarlaFen;
using Microsoft.VisualBasic;
using System.IO.Ports;

namespace PetReader_SW
{
    public partial class frmBluetooth : Form
    {
        /// <summary>
        /// Address of the clicked row with the colons removed, in the form passed to the pair,
        /// connect and remove calls.
        /// </summary>
        private string _address = string.Empty;
        /// <summary>
        /// COM port of the clicked or newly paired reader; an empty value means the row has no
        /// port, which the form treats as not paired.
        /// </summary>
        public string _PortCom = string.Empty;
        /// <summary>
        /// Port in use when the form was opened; unpairing a row that shows this port also removes
        /// the active reader from ReaderManager.
        /// </summary>
        private string FormCurrentPort = String.Empty;
        /// <summary>
        /// Holds one of "discover_devices", "discover_devices_extended", "pair_device" or
        /// "connect_reader"; DoWork and RunWorkerCompleted both switch on it, so it selects both
        /// the work and how its result is shown.
        /// </summary>
        private string CommCmd =string.Empty;
        /// <summary>
        /// PIN typed in the pair dialog, read later by the pair_device branch of DoWork.
        /// </summary>
        private string btpin = string.Empty;
        /// <summary>
        /// Cached discovery result, one string per device with name, port and address joined by a
        /// separator character; DoWork only queries the devices while this is null.
        /// </summary>
        private IList<string> devicenames = null;

        public frmBluetooth(string CurrentPort)
        {
            InitializeComponent();
            FormCurrentPort = CurrentPort;
        }

        public void frmBluetooth_Load(object sender, EventArgs e)
        {
            // The first listing shows remembered devices matched against the available reader
            // connections, without a full inquiry.
            DiscoverBluetooth(false);
        }

        public void m_buttDiscovery_Click(object sender, EventArgs e)
        {
            // Dropping the cache forces DoWork to run the extended inquiry instead of reusing the
            // previous list.
            if (devicenames != null)
            {
                devicenames.Clear();
                devicenames = null;
            }
            DiscoverBluetooth(true);
        }

        private void DiscoverBluetooth(Boolean extended)
        {
            // The action buttons stay disabled until a row is clicked; the list and the discovery
            // button come back in RunWorkerCompleted.
            m_buttPair.Enabled = false;
            m_buttDiscovery.Enabled = false;
            m_buttDisconnect.Enabled = false;
            m_buttProtocol.Enabled = false;
            listBlutooth.Items.Clear();
            this.listBlutooth.Enabled = false;
            if (extended)
            {
                CommCmd = "discover_devices_extended";
            }
            else
            {
                CommCmd = "discover_devices";
            }
                
            try
            {
                if (!BGW_Connection.IsBusy)
                {
                    System.Windows.Forms.Application.UseWaitCursor = true;
                    // DoEvents lets the wait cursor appear before the worker starts.
                    System.Windows.Forms.Application.DoEvents();
                    BGW_Connection.RunWorkerAsync();
                }

            }
            catch (Exception ex) { Console.WriteLine(ex.ToString()); }

        }

        /// <summary>
        /// Inserts a colon after every two characters of the trimmed address, so "001122AABBCC"
        /// becomes "00:11:22:AA:BB:CC". An odd length leaves a single last character ("ABC" gives
        /// "AB:C"), and an empty input returns an empty string.
        /// </summary>
        private string FormatAddressBluetooth(string address)
        {
            char[] addressChars = address.Trim().ToCharArray();
            string formatted = string.Empty;
            int i = 0;
            foreach (var c in addressChars)
            {
                i++;
                // i counts characters within the current pair; on the third character it writes
                // the colon and restarts the count at 1.
                if (i > 2)
                {
                    formatted += ":";
                    i = 1;
                }
                formatted += c.ToString();
            }
            return formatted;
        }

        /// <summary>
        /// to find matched selected address, ask for pin
        /// </summary>
        private void m_buttPair_Click(object sender, EventArgs e)
        {
            // InputBox returns an empty string when cancelled, so cancelling skips pairing; "1234"
            // is the preset answer shown at position 200,200.
            btpin = Interaction.InputBox(Resource_Labels.MessageBoxBlueTooth_PIN, Resource_Labels.MessageBoxBlueTooth_title, "1234", 200, 200);
            if (btpin.Length > 0)
            {
                CommCmd = "pair_device";
                m_buttPair.Enabled = false;
                if (!BGW_Connection.IsBusy)
                {
                    BGW_Connection.RunWorkerAsync();
                }
            }
        }

        private void listBlutooth_Click(object sender, EventArgs e)
        {
            // Column 1 holds the port and column 2 the formatted address; removing the colons
            // restores the form that FormatAddressBluetooth started from.
            _PortCom = this.listBlutooth.SelectedItems[0].SubItems[this.listBlutooth.Columns[1].Index].Text.Trim();
            _address = this.listBlutooth.SelectedItems[0].SubItems[this.listBlutooth.Columns[2].Index].Text.Replace(":", "");
            // A row with a port is treated as paired, so it can be connected or unpaired; a row
            // without one can only be paired.
            if (_PortCom.Length > 0)
            {
                m_buttProtocol.Enabled = true;
                m_buttPair.Enabled = false;
                m_buttDisconnect.Enabled = true;
            }
            else
            {
                m_buttProtocol.Enabled = false;
                m_buttPair.Enabled = true;
                m_buttDisconnect.Enabled = false;
            }
            return;
        }

        private void BGW_Connection_DoWork(object sender, DoWorkEventArgs e)
        {
            // The cursor is the UI thread's, so it is set there.
            this.Invoke((MethodInvoker)(() =>
            {
                System.Windows.Forms.Application.UseWaitCursor = true;
                this.UseWaitCursor = true;
                System.Windows.Forms.Application.DoEvents();
            }));
            // 0 is the success code for pair_device; connect_reader overwrites it with a bool.
            e.Result = 0;
            switch (CommCmd)
            {
                case "discover_devices":
                case "discover_devices_extended":
                    // On any exception the worker returns with the list still empty, because
                    // DiscoverBluetooth cleared it; completion still re-enables the list and the
                    // discovery button.
                    try
                    { 
                        if (devicenames == null)
                        {
                            // The extended command runs a full inquiry; the plain one asks only
                            // for remembered devices, given the current reader connections.
                            if (CommCmd == "discover_devices_extended")
                            {
                                // inquery
                                devicenames = BlueToothClass.GetDevicesBluetooth();
                            }
                            else
                            {
                                var ports = new List<string>(ReaderBluetooth.AvailableConnections());
                                devicenames = BlueToothClass.GetRememberedDevicesBluetooth(ports);
                            }
                        }
                    }
                    catch { return; }
                    // ListView calls go through Invoke because DoWork runs off the UI thread.
                    this.Invoke((MethodInvoker)(() => 
                    {
                            listBlutooth.Items.Clear();
                    }));

                    foreach (var dn in devicenames)
                    {
                        ListViewItem item = new ListViewItem();
                        // Index 7 is the bluetooth.png image in m_imageList_Bluetooth.
                        item.ImageIndex = 7;
                        item.Text = dn;
                        // Each entry splits at the separator into name [0], port [1] and address
                        // [2].
                        string[] fields = dn.Split(new char[] { '\x00B5' });
                        item.Text = fields[0];
                        item.SubItems.Add(fields[1] ?? "");
                        item.SubItems.Add(FormatAddressBluetooth(fields[2]));
                        item.UseItemStyleForSubItems = false;
                        this.Invoke((MethodInvoker)(() =>
                        {
                            listBlutooth.Items.Add(item);
                        }));     
                    }
                    break;
                case "pair_device":
                    // Snapshot of the serial connections before pairing, so the port that pairing
                    // adds can be found as the one missing from this list.
                    var portsBefore = new List<string>(ReaderBluetooth.AvailableConnections());
                    if (!BlueToothClass.Pairbluetooth(_address, btpin))
                    {
                        // return error
                        e.Result = 1;
                        break;
                    }
                    else if (!BlueToothClass.Connect(_address))
                    {
                        // return error
                        e.Result = 2;
                    }
                    // wait to have new port
                    var watch = Stopwatch.StartNew();
                    // Polls until the connection count exceeds the snapshot or 20000 ms pass; this
                    // loop blocks the worker thread, not the UI.
                    do
                    {
                    } while ((ReaderBluetooth.AvailableConnections().Count() <= portsBefore.Count()) && (watch.ElapsedMilliseconds < 20000));
                    // An elapsed time under 20000 ms means the loop ended because a new port
                    // appeared.
                    if (watch.ElapsedMilliseconds < 20000)
                    {
                        // found the new connexion
                        var portsAfter = new List<string>(ReaderBluetooth.AvailableConnections());
                        foreach (var port in portsAfter)
                        {
                            // The first port not in the snapshot becomes the reader's port.
                            if (!portsBefore.Contains(port))
                            {
                                _PortCom = port;
                                break;
                            }
                        }
                    }
                    else
                        e.Result = 2;
                    break;
                case "connect_reader":
                    // RunWorkerCompleted casts this result to bool: true closes the form, false
                    // shows the version-failure message.
                    e.Result = ReaderManager.Instance.TestNewConnection(new ReaderBluetooth(_PortCom));
                    break;
            }
        }

         /// <summary>
         /// Runs on the UI thread, so it updates the controls directly.
         /// </summary>
         private void BGW_Connection_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            switch (CommCmd)
            {
                case "discover_devices":
                case "discover_devices_extended":
                    this.listBlutooth.Enabled = true;
                    m_buttDiscovery.Enabled = true;
                    break;
                case "pair_device":
                       // 0 writes the new port into the selected row; 1 means pairing failed; any
                       // other code shows the no-port message. That covers 2, which means a failed
                       // connect or no new port within 20 s.
                       switch ((int)e.Result)
                    {
                        case 0:
                            // Once the row shows the port, the next click on it treats the device
                            // as paired.
                            this.listBlutooth.SelectedItems[0].SubItems[this.listBlutooth.Columns[1].Index].Text = _PortCom;
                            this.listBlutooth.SelectedItems[0].Selected = false;
                            this.listBlutooth.Invalidate();
                            break;
                        case 1:
                            MessageBox.Show(this, Resource_Labels.MessageBoxBlueTooth_NoPair, Resource_Labels.MessageBoxBlueTooth_title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        default:
                            MessageBox.Show(this, Resource_Labels.MessageBoxBlueTooth_noport, Resource_Labels.MessageBoxBlueTooth_title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                    }
                    break;
                case "connect_reader":
                    if ((bool)e.Result)
                    {
                        this.Close();
                    }
                    else
                    {
                        MessageBox.Show(this, Resource_Labels.MessageBoxVersionFailure_text,
                                              Resource_Labels.MessageBoxVersionFailure_title,
                                              MessageBoxButtons.OK,
                                              MessageBoxIcon.Error);
                    }
                    break;
            }
            // The cursor flags are reset after every command, whatever its result.
            this.Cursor = Cursors.Default;
            this.UseWaitCursor = false;
            System.Windows.Forms.Application.UseWaitCursor = false;
            this.UseWaitCursor = false;
            System.Windows.Forms.Application.DoEvents();
            return;
        }

        /// <summary>
        /// Removes the pairing for _address. On success the row's port cell is emptied, so a later
        /// click offers pairing again; on failure the row is left unchanged.
        /// </summary>
        private void m_buttUnpair_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Application.UseWaitCursor = true;
            System.Windows.Forms.Application.DoEvents();
            m_buttDisconnect.Enabled = false;
            m_buttProtocol.Enabled = false;
            if (BlueToothClass.RemoveDevice(_address))
            {
                // this is required to disconnect correctly
                if (this.listBlutooth.SelectedItems[0].SubItems[this.listBlutooth.Columns[1].Index].Text == FormCurrentPort)
                {
                    ReaderManager.Instance.RemoveDevice(null);
                }

                // An empty port cell is what listBlutooth_Click reads as unpaired.
                this.listBlutooth.SelectedItems[0].SubItems[this.listBlutooth.Columns[1].Index].Text = "";
                this.listBlutooth.SelectedItems[0].Selected = false;
                this.listBlutooth.Invalidate();
            }
            System.Windows.Forms.Application.UseWaitCursor = false;
        }

        /// <summary>
        /// Does nothing without a port. Otherwise DoWork tests a new ReaderBluetooth on _PortCom
        /// through ReaderManager, and the form closes on success.
        /// </summary>
        private void m_buttConnect_Click(object sender, EventArgs e)
        {
            if (_PortCom != "")
            {
                System.Windows.Forms.Application.UseWaitCursor = true;
                System.Windows.Forms.Application.DoEvents();
                m_buttProtocol.Enabled = false;
                m_buttDisconnect.Enabled = false;
                CommCmd = "connect_reader";
                try
                {
                    if (!BGW_Connection.IsBusy)
                    {
                        BGW_Connection.RunWorkerAsync(_PortCom);
                    }
                }
                catch (Exception ex) { Console.WriteLine(ex.ToString()); }

                System.Windows.Forms.Application.UseWaitCursor = false;
                this.UseWaitCursor = false;
            }
        }

        private void m_buttClose_Click(object sender, EventArgs e)
        {
            // Cancellation is allowed because WorkerSupportsCancellation is set; the wait-cursor
            // flags set by the other handlers are then cleared before closing.
            BGW_Connection.CancelAsync();
            this.Cursor = Cursors.Default;
            this.UseWaitCursor = false;
            System.Windows.Forms.Application.UseWaitCursor = false;
            this.UseWaitCursor = false;
            System.Windows.Forms.Application.DoEvents();
            Close();
        }

    }
}
