namespace PetReader_SW
{
    partial class frmBluetoothDiscovering
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmBluetoothDiscovering));
            this.lblPairing = new System.Windows.Forms.Label();
            this.lblAdvice = new System.Windows.Forms.Label();
            this.lvDevicesFound = new System.Windows.Forms.ListView();
            this.columnDeviceName = new System.Windows.Forms.ColumnHeader();
            this.columnDeviceAddress = new System.Windows.Forms.ColumnHeader();
            this.btBluetoothPair = new System.Windows.Forms.Button();
            this.btBluetoothDiscover = new System.Windows.Forms.Button();
            this.bgWorkerBluetoothDiscover = new System.ComponentModel.BackgroundWorker();
            this.btClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblPairing
            // 
            this.lblPairing.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            resources.ApplyResources(this.lblPairing, "lblPairing");
            this.lblPairing.Name = "lblPairing";
            // 
            // lblAdvice
            // 
            this.lblAdvice.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            resources.ApplyResources(this.lblAdvice, "lblAdvice");
            this.lblAdvice.Name = "lblAdvice";
            // 
            // lvDevicesFound
            // 
            this.lvDevicesFound.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnDeviceName,
            this.columnDeviceAddress});
            this.lvDevicesFound.FullRowSelect = true;
            this.lvDevicesFound.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("lvDevicesFound.Items"))),
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("lvDevicesFound.Items1")))});
            resources.ApplyResources(this.lvDevicesFound, "lvDevicesFound");
            this.lvDevicesFound.MultiSelect = false;
            this.lvDevicesFound.Name = "lvDevicesFound";
            this.lvDevicesFound.UseCompatibleStateImageBehavior = false;
            this.lvDevicesFound.View = System.Windows.Forms.View.Details;
            this.lvDevicesFound.SelectedIndexChanged += new System.EventHandler(this.lvDevicesFound_SelectedIndexChanged);
            // 
            // columnDeviceName
            // 
            resources.ApplyResources(this.columnDeviceName, "columnDeviceName");
            // 
            // columnDeviceAddress
            // 
            resources.ApplyResources(this.columnDeviceAddress, "columnDeviceAddress");
            // 
            // btBluetoothPair
            // 
            resources.ApplyResources(this.btBluetoothPair, "btBluetoothPair");
            this.btBluetoothPair.Name = "btBluetoothPair";
            this.btBluetoothPair.UseVisualStyleBackColor = true;
            this.btBluetoothPair.Click += new System.EventHandler(this.btBluetoothPair_Click);
            // 
            // btBluetoothDiscover
            // 
            resources.ApplyResources(this.btBluetoothDiscover, "btBluetoothDiscover");
            this.btBluetoothDiscover.Name = "btBluetoothDiscover";
            this.btBluetoothDiscover.UseVisualStyleBackColor = true;
            this.btBluetoothDiscover.Click += new System.EventHandler(this.btBluetoothDiscover_Click);
            // 
            // bgWorkerBluetoothDiscover
            // 
            this.bgWorkerBluetoothDiscover.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorkerBluetoothDiscover_DoWork);
            this.bgWorkerBluetoothDiscover.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWorkerBluetoothDiscover_RunWorkerCompleted);
            // 
            // btClose
            // 
            resources.ApplyResources(this.btClose, "btClose");
            this.btClose.Name = "btClose";
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // frmBluetoothDiscovering
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ControlBox = false;
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.lblPairing);
            this.Controls.Add(this.lblAdvice);
            this.Controls.Add(this.lvDevicesFound);
            this.Controls.Add(this.btBluetoothPair);
            this.Controls.Add(this.btBluetoothDiscover);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "frmBluetoothDiscovering";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmBluetoothDiscovering_FormClosing);
            this.Load += new System.EventHandler(this.frmBluetoothDiscovering_Load);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lblPairing;
        private System.Windows.Forms.Label lblAdvice;
        private System.Windows.Forms.ListView lvDevicesFound;
        private System.Windows.Forms.ColumnHeader columnDeviceName;
        private System.Windows.Forms.ColumnHeader columnDeviceAddress;
        private System.Windows.Forms.Button btBluetoothPair;
        private System.Windows.Forms.Button btBluetoothDiscover;
        private System.ComponentModel.BackgroundWorker bgWorkerBluetoothDiscover;
        private System.Windows.Forms.Button btClose;
    }
}
