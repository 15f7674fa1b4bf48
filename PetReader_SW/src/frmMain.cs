/*
 * The main window: lists the ports the system offers, hands the chosen one to ReaderManager, shows
 * its messages and the active reader, opens the other windows and switches the language. The
 * manager's events come from background threads and pass through BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using GarlaFen;
using PetReader_SW.Properties;

namespace PetReader_SW
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// The order matches the items of cmbLanguage, so a combo index and an index in this array
        /// name the same language.
        /// </summary>
        static readonly string[] languages = { "en", "fr", "es", "pt" };
        /// <summary>
        /// These are kept from the last listing so btnConnect_Click can tell which kind of link a
        /// chosen name needs.
        /// </summary>
        IList<string> bluetooth_ports, usb_ports;

        public frmMain()
        {
            InitializeComponent();
            LangManager.SetLang(Settings.Default.Language);
            LangManager.ApplyCulture(this);
            // If the stored language is not in the array, IndexOf gives -1 and no item is
            // selected. The handler is attached on the next line, so this first selection does not
            // save the settings.
            cmbLanguage.SelectedIndex = Array.IndexOf(languages, LangManager.GetLang());
            cmbLanguage.SelectedIndexChanged += cmbLanguage_SelectedIndexChanged;
            var manager = ReaderManager.Instance;
            manager.ConnectionMessage += manager_Status;
            manager.ConnectionError += manager_Status;
            manager.ConnectionResult += manager_ConnectionResult;
            manager.ActiveDeviceChange += manager_ActiveDeviceChange;
            // ReaderManager.Instance is shared, so the handlers are removed here; otherwise its
            // events would keep calling into a disposed form.
            Disposed += (s, e) =>
            {
                manager.ConnectionMessage -= manager_Status;
                manager.ConnectionError -= manager_Status;
                manager.ConnectionResult -= manager_ConnectionResult;
                manager.ActiveDeviceChange -= manager_ActiveDeviceChange;
            };
            list_ports(Settings.Default.COM_Port);
            show_active();
        }

        void frmMain_Shown(object sender, EventArgs e)
        {
            // The check date is saved before the window opens, so the check counts as done even if
            // open_update then closes the program.
            if (SoftwareUpdater.TimeToCheck())
            {
                SoftwareUpdater.UpdateLastCheckDate(DateTime.Now);
                Settings.Default.Save();
                open_update();
            }
        }

        void list_ports(string select)
        {
            bluetooth_ports = ReaderBluetooth.AvailableConnections();
            usb_ports = ReaderOthers.AvailableConnections();
            cmbPorts.Items.Clear();
            foreach (var port in ReaderCom.AvailableConnections().Concat(bluetooth_ports).Concat(usb_ports))
            {
                cmbPorts.Items.Add(port);
            }
            // The previous choice is kept if it is still listed; otherwise the first item is
            // chosen. With no items, Math.Min(0, -1) gives -1 and the selection is cleared.
            cmbPorts.SelectedIndex = cmbPorts.Items.Contains(select) ? cmbPorts.Items.IndexOf(select) : Math.Min(0, cmbPorts.Items.Count - 1);
        }

        void cmbPorts_DropDown(object sender, EventArgs e)
        {
            // The list is rebuilt each time it drops down, and the current item is passed so it
            // stays selected.
            list_ports((string)cmbPorts.SelectedItem);
        }

        void btnConnect_Click(object sender, EventArgs e)
        {
            var port = (string)cmbPorts.SelectedItem;
            if (port == null) return;
            IReaderConnection link;
            // A name found in the Bluetooth list wins even if the USB list also has it. Names
            // found in neither list are plain COM ports and open at 9600 baud.
            if (bluetooth_ports.Contains(port)) link = new ReaderBluetooth(port);
            else if (usb_ports.Contains(port)) link = new ReaderOthers(port, 115200);
            else link = new ReaderCom(port, 9600);
            // This returns at once; the outcome arrives later through the ConnectionResult event.
            ReaderManager.Instance.TestNewConnectionAsync(link);
        }

        void btnDisconnect_Click(object sender, EventArgs e)
        {
            ReaderManager.Instance.RemoveDevice();
        }

        void btnReconnect_Click(object sender, EventArgs e)
        {
            ReaderManager.Instance.ReconnectLastConnection();
        }

        /// <summary>
        /// This handles both ConnectionMessage and ConnectionError. Calls from other threads are
        /// re-posted with BeginInvoke, which does not wait, so the manager's thread never blocks on
        /// the UI.
        /// </summary>
        void manager_Status(object sender, StatusEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => manager_Status(sender, e)));
                return;
            }
            txtStatus.AppendText(e.Message + Environment.NewLine);
        }

        void manager_ConnectionResult(object sender, ResultEventArgs e)
        {
            // The text goes through manager_Status, so it is moved to the UI thread in the same
            // way.
            manager_Status(sender, new StatusEventArgs(LangManager.GetLabel(e.Successful ? "msgConnected" : "msgNotConnected")));
        }

        void manager_ActiveDeviceChange(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => manager_ActiveDeviceChange(sender, e)));
                return;
            }
            show_active();
        }

        void show_active()
        {
            var dev = ReaderManager.Instance.ActiveDevice;
            // With no device, the label goes back to its localized default text.
            lblReader.Text = dev == null ? LangManager.GetLabel("lblReader.Text") :
                dev.DeviceName + " " + dev.SoftwareVersion + " (" + dev.PortName + ")";
            // Both interfaces are needed; a null device fails both checks, so the button stays
            // disabled.
            btnReaderBluetooth.Enabled = dev is IReaderBluetooth && dev is IReaderConfig;
        }

        void btnSettings_Click(object sender, EventArgs e)
        {
            using (var f = new frmReaderSettings())
            {
                f.Shown += (s, a) => f.Loaded();
                // If Unload returns false the close is cancelled and the settings window stays
                // open.
                f.FormClosing += (s, a) => a.Cancel = !f.Unload();
                f.ShowDialog(this);
            }
        }

        void btnBluetooth_Click(object sender, EventArgs e)
        {
            var dev = ReaderManager.Instance.ActiveDevice;
            using (var f = new frmBluetooth(dev == null ? "" : dev.PortName))
            {
                f.ShowDialog(this);
            }
        }

        void btnReaderBluetooth_Click(object sender, EventArgs e)
        {
            using (var f = new frmBluetoothDiscovering())
            {
                f.ShowDialog(this);
            }
        }

        void btnUpdate_Click(object sender, EventArgs e)
        {
            open_update();
        }

        /// <summary>
        /// A downloaded update is started once its window has closed, and the program then ends.
        /// </summary>
        void open_update()
        {
            // The comparer turns the two IsNewerVersion checks into 1 or -1; when neither holds,
            // the versions count as equal.
            var updater = new SoftwareUpdater("PetReaderSW", Application.ProductVersion, Comparer<string>.Create((a, b) =>
                SoftwareUpdater.IsNewerVersion(b, a, false) ? 1 : SoftwareUpdater.IsNewerVersion(a, b, false) ? -1 : 0));
            string downloaded = null;
            using (var f = new frmSoftwareUpdate(updater, LangManager.GetLabel("frmSoftwareUpdate", "lblCurrentVersion.Text") + " " + Application.ProductVersion))
            {
                // Only the file name is kept here; it is started after the dialog has been
                // disposed.
                f.UpdateDownloaded += (s, a) => { downloaded = a.Filename; f.Close(); };
                f.ShowDialog(this);
            }
            if (downloaded != null)
            {
                // Closing the main window ends Application.Run, so the program exits once the
                // downloaded file has been started.
                Process.Start(downloaded);
                Close();
            }
        }

        void cmbLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The code returned by GetLang is what gets saved. Culture is applied before
            // show_active so the reader line is rebuilt in the new language.
            LangManager.SetLang(languages[cmbLanguage.SelectedIndex]);
            Settings.Default.Language = LangManager.GetLang();
            Settings.Default.Save();
            LangManager.ApplyCulture(this);
            show_active();
        }
    }
}
