/*
 * Scans for Bluetooth devices through the connected reader and sets one as the reader's partner,
 * keeping a name for each partner address. The reader is ReaderManager's active device at
 * construction. It is used through IReaderConfig for the role and remote-address variables, and
 * through IReaderBluetooth for reset and discovery. Discovery runs on a BackgroundWorker that
 * first forces slave role, retries the scan and fills the list through Invoke. Pairing sets master
 * role and the remote address, resets the reader's Bluetooth, and records the device in a static
 * address-to-name dictionary saved to device_list.xml.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Xml.Serialization;
using GarlaFen;

namespace PetReader_SW
{
    // Port COM only
    // Read Bluetooth Information from reader
    public partial class frmBluetoothDiscovering : Form
    {

        #region private attributes 

        /// <summary>
        /// Every property and handler below casts this reader to IReaderConfig or IReaderBluetooth.
        /// </summary>
        private ReaderProtocol reader = null;

        /// <summary>
        /// BluetoothRole stores Slave as the string "1" and Master as "2" in the reader variable,
        /// not these enum numbers.
        /// </summary>
        public enum Role { Slave = 0, Master = 1 };

        // Device memory
        private static Dictionary<string, string> _knownDeviceList = null;
        /// <summary>
        /// A relative path, so the file is read and written in the process's current directory.
        /// </summary>
        private const string KnownDeviceFile = "device_list.xml";

        #endregion

        ////////////////////////////////////////////////////////////////
        ///// Open the file device_list.xml               
        ////////////////////////////////////////////////////////////////
        public static Dictionary<string, string> KnownDeviceList
        {
            get
            {
                // Loaded on first access; later reads return the same dictionary object.
                if (null == _knownDeviceList)
                {
                    LoadDeviceDictionary();
                }
                return _knownDeviceList;
            }
        }

        /// <summary>
        /// Creates the dictionary if needed, then adds the file's entries to it; a missing file
        /// leaves it empty. Each entry is "address,name", so "AA:BB,Collar" gives key "AA:BB" and
        /// value "Collar". Dictionary.Add throws when an address is already present.
        /// </summary>
        public static void LoadDeviceDictionary()
        {
            if (null == _knownDeviceList)
            {
                _knownDeviceList = new Dictionary<string, string>();
            }
            if (!File.Exists(KnownDeviceFile))
            {
                return;
            }
            // read the known device list
            string[] dlist;
            var serializer = new XmlSerializer(typeof(string[]));
            using (var reader = new StreamReader(KnownDeviceFile))
            {
                dlist = serializer.Deserialize(reader) as string[];
            }
            //Generating a key-value pair of device_list.xml to work with it which then will be entered into the _knownDeviceList
            foreach (var device in dlist)
            {
                // Split at commas; only the first two pieces are used.
                _knownDeviceList.Add(device.Split(new char[] { ',' })[0], device.Split(new char[] { ',' })[1]);
            }
        }

        /// <summary>
        /// Writes the dictionary as a string array of "address,name" entries, replacing the file;
        /// does nothing if the dictionary was never created.
        /// </summary>
        public static void SaveDeviceDictionary()
        {
            List<string> strList = new List<string>();

            if (null == _knownDeviceList)
            {
                return;
            }
            //Storing the _knownDeviceList in the device_list.xml
            foreach (KeyValuePair<string, string> kv in _knownDeviceList)
            {
                strList.Add(kv.Key + "," + kv.Value);
            }
            var serializer = new XmlSerializer(typeof(string[]));
            using (var writer = new StreamWriter(KnownDeviceFile))
            {
                serializer.Serialize(writer, strList.ToArray());
            }
        }

        #region constructors

        public frmBluetoothDiscovering()
        {
            InitializeComponent();

            // Feed radio button with current config (only if Reader detected)
            reader = ReaderManager.Instance.ActiveDevice;
        }

        #endregion

        #region private eventHandlers

        private void frmBluetoothDiscovering_Load(object sender, EventArgs e)
        {
            // Clears the two items the designer loads from resources; pairing stays disabled until
            // a row is selected.
            lvDevicesFound.Items.Clear();
            btBluetoothPair.Enabled = false;
        }

        #endregion

        #region private methods and variables

        /// <summary>
        /// Maps the reader's BTS_CONTROL_IRQ basic variable to a role. The getter tests "1" before
        /// "2", so a value containing both reads as Slave, and any other value also reads as Slave.
        /// </summary>
        public Role BluetoothRole
        {
            get
            {
                IConfigVariable confvar;
                string value;
                confvar = ((IReaderConfig)reader).GetBasicVariables().First(x => x.ID == (int)ConfigBasicID.BTS_CONTROL_IRQ);
                if (null != confvar)
                {
                    value = confvar.Value;
                    if (value.Contains("1"))
                        return Role.Slave;
                    if (value.Contains("2"))
                        return Role.Master;
                    else
                        return Role.Slave;
                }
                return Role.Slave;

            }
            set
            {
                IConfigVariable confvar;
                string strvalue;
                confvar = ((IReaderConfig)reader).GetBasicVariables().First(x => x.ID == (int)ConfigBasicID.BTS_CONTROL_IRQ);
                if (null != confvar)
                {
                    strvalue = string.Empty;
                    switch (value)
                    {
                        case Role.Slave: strvalue = "1"; break;
                        case Role.Master: strvalue = "2"; break;
                    }
                    // SetVariable is sent only when the stored value differs, so repeating the
                    // same role causes no reader write.
                    if ((strvalue != string.Empty) && (confvar.Value != strvalue))
                    {
                        confvar.Value = strvalue;
                        ((IReaderConfig)reader).SetVariable(confvar);
                    }
                }
            }
        }

        /// <summary>
        /// Reader's BTS_DEVICE_ADDR basic variable; the setter writes it only when the value
        /// changes.
        /// </summary>
        public string RemoteAddr
        {
            get
            {
                IConfigVariable confvar = ((IReaderConfig)reader).GetBasicVariables().First(x => x.ID == (int)ConfigBasicID.BTS_DEVICE_ADDR);
                return confvar.Value;
            }
            set
            {
                IConfigVariable confvar;
                confvar = ((IReaderConfig)reader).GetBasicVariables().First(x => x.ID == (int)ConfigBasicID.BTS_DEVICE_ADDR);
                if ((null != confvar) && (confvar.Value != value))
                {
                    confvar.Value = value;
                    ((IReaderConfig)reader).SetVariable(confvar);
                }
            }
        }

        #endregion

        #region UI

        private void btBluetoothDiscover_Click(object sender, EventArgs e)
        {
            lvDevicesFound.Items.Clear();
            // Refresh repaints the emptied list before the scan starts; the button is re-enabled
            // inside DoWork's Invoke, or on completion when the scan threw.
            this.Refresh();

            btBluetoothDiscover.Enabled = false;
            this.Cursor = Cursors.WaitCursor; ;
            // Discover on Backgroung Work
            bgWorkerBluetoothDiscover.RunWorkerAsync();
        }

        private void btBluetoothPair_Click(object sender, EventArgs e)
        {
            // No device detected
            if (lvDevicesFound.SelectedItems.Count != 1)
            {
                return;
            }

            // Role and remote address are written before BluetoothReset, so the reset runs with
            // both in place.
            ListViewItem selectedDevice = lvDevicesFound.SelectedItems[0];
            // Set remote address
            BluetoothRole = Role.Master;
            RemoteAddr = selectedDevice.SubItems[columnDeviceAddress.Index].Text;
            ((IReaderBluetooth)reader).BluetoothReset();

            // remember partner
            if (KnownDeviceList.ContainsKey(selectedDevice.SubItems[columnDeviceAddress.Index].Text))
            {
                // A stored name is kept when the row shows "Unknown", so a scan without a name
                // does not erase it; a new address is added with whatever name is shown.
                if (selectedDevice.SubItems[columnDeviceName.Index].Text != "Unknown")
                {
                    _knownDeviceList[selectedDevice.SubItems[columnDeviceAddress.Index].Text] = selectedDevice.SubItems[columnDeviceName.Index].Text;
                }
            }
            else
                _knownDeviceList.Add(selectedDevice.SubItems[columnDeviceAddress.Index].Text, selectedDevice.SubItems[columnDeviceName.Index].Text);
            // Saved immediately so the partner list survives a restart.
            SaveDeviceDictionary();

            // set bold for listitem
            foreach (ListViewItem listitem in lvDevicesFound.Items)
            {
                // Afterwards only the paired row is bold.
                listitem.Font = new System.Drawing.Font(lvDevicesFound.Font, FontStyle.Regular);
            }
            lvDevicesFound.SelectedItems[0].Font = new System.Drawing.Font(lvDevicesFound.SelectedItems[0].Font, FontStyle.Bold);
            lvDevicesFound.SelectedItems[0].Selected = false;
            btBluetoothPair.Enabled = false;
        }

        private void lvDevicesFound_SelectedIndexChanged(object sender, EventArgs e)
        {
            // MultiSelect is false, so this is true whenever any row is selected.
            btBluetoothPair.Enabled = (lvDevicesFound.SelectedItems.Count == 1);
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion

        #region Background threads functions

        private void frmBluetoothDiscovering_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is refused while scanning because DoWork finishes with an Invoke on this
            // form.
            if (bgWorkerBluetoothDiscover.IsBusy)
            {
                e.Cancel = true;
            }
        }

        private void bgWorkerBluetoothDiscover_DoWork(object sender, DoWorkEventArgs e)
        {
            Dictionary<String, String> lastScan = null;

            // Discovery always runs with the reader in slave role; switching from master takes a
            // reset and a 2000 ms pause before scanning.
            if (BluetoothRole == Role.Master)
            {
                BluetoothRole = Role.Slave;
                ((IReaderBluetooth)reader).BluetoothReset();
                System.Threading.Thread.Sleep(2000);
            }

            // Up to three scans, with a 3000 ms pause after each failure (a null result). Three
            // failures therefore add 9000 ms of pauses and leave lastScan null and the list empty.
            int retry = 3;
            while (retry > 0)
            {
                lastScan = ((IReaderBluetooth)reader).BluetoothDiscover();
                if (null != lastScan) break;

                retry--;
                System.Threading.Thread.Sleep(3000);
            }
            // Feed the devices list
            this.Invoke((MethodInvoker)(() =>
            {
                this.Cursor = Cursors.Default;
                btBluetoothDiscover.Enabled = true;

                // Each entry maps address to name: the name goes into column 0 and the address
                // into the address column that btBluetoothPair_Click reads back.
                if (lastScan != null)
                {
                    foreach (KeyValuePair<string, string> device in lastScan)
                    {
                        lvDevicesFound.Items.Add(device.Value);
                        lvDevicesFound.Items[lvDevicesFound.Items.Count - 1].SubItems.Add(device.Key);
                    }
                }
            }));
        }

        /// <summary>
        /// A scan that threw never reached the Invoke above, so the cursor and the button come back
        /// here and the error is shown.
        /// </summary>
        private void bgWorkerBluetoothDiscover_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this.Cursor = Cursors.Default;
                btBluetoothDiscover.Enabled = true;
                MessageBox.Show(this, e.Error.Message, Resource_Labels.MessageBoxBlueTooth_title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion
    }
}
