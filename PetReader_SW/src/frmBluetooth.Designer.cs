namespace PetReader_SW
{
    partial class frmBluetooth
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmBluetooth));
            this.listBlutooth = new System.Windows.Forms.ListView();
            this.Devices = new System.Windows.Forms.ColumnHeader();
            this.Port = new System.Windows.Forms.ColumnHeader();
            this.Address = new System.Windows.Forms.ColumnHeader();
            this.m_imageList_Bluetooth = new System.Windows.Forms.ImageList(this.components);
            this.m_buttClose = new System.Windows.Forms.Button();
            this.m_groupEIDTag = new System.Windows.Forms.GroupBox();
            this.m_buttProtocol = new System.Windows.Forms.Button();
            this.m_buttDisconnect = new System.Windows.Forms.Button();
            this.m_buttPair = new System.Windows.Forms.Button();
            this.m_buttDiscovery = new System.Windows.Forms.Button();
            this.bg_Devices = new System.ComponentModel.BackgroundWorker();
            this.BGW_Connection = new System.ComponentModel.BackgroundWorker();
            this.m_groupEIDTag.SuspendLayout();
            this.SuspendLayout();
            // 
            // listBlutooth
            // 
            resources.ApplyResources(this.listBlutooth, "listBlutooth");
            this.listBlutooth.BackColor = System.Drawing.SystemColors.Window;
            this.listBlutooth.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Devices,
            this.Port,
            this.Address});
            this.listBlutooth.FullRowSelect = true;
            this.listBlutooth.Name = "listBlutooth";
            this.listBlutooth.SmallImageList = this.m_imageList_Bluetooth;
            this.listBlutooth.UseCompatibleStateImageBehavior = false;
            this.listBlutooth.View = System.Windows.Forms.View.Details;
            this.listBlutooth.Click += new System.EventHandler(this.listBlutooth_Click);
            // 
            // Devices
            // 
            resources.ApplyResources(this.Devices, "Devices");
            // 
            // Port
            // 
            resources.ApplyResources(this.Port, "Port");
            // 
            // Address
            // 
            resources.ApplyResources(this.Address, "Address");
            // 
            // m_imageList_Bluetooth
            // 
            this.m_imageList_Bluetooth.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imageList_Bluetooth.ImageStream")));
            this.m_imageList_Bluetooth.Tag = "0";
            this.m_imageList_Bluetooth.TransparentColor = System.Drawing.Color.Transparent;
            this.m_imageList_Bluetooth.Images.SetKeyName(0, "DownloadTagFromRead.png");
            this.m_imageList_Bluetooth.Images.SetKeyName(1, "bluetoothFind.png");
            this.m_imageList_Bluetooth.Images.SetKeyName(2, "SaveTagFromRead.png");
            this.m_imageList_Bluetooth.Images.SetKeyName(3, "SaveTagToFile.png");
            this.m_imageList_Bluetooth.Images.SetKeyName(4, "SearchReader.png");
            this.m_imageList_Bluetooth.Images.SetKeyName(5, "EditTableHS.png");
            this.m_imageList_Bluetooth.Images.SetKeyName(6, "ComPortConnect.png");
            this.m_imageList_Bluetooth.Images.SetKeyName(7, "bluetooth.png");
            // 
            // m_buttClose
            // 
            resources.ApplyResources(this.m_buttClose, "m_buttClose");
            this.m_buttClose.Name = "m_buttClose";
            this.m_buttClose.Click += new System.EventHandler(this.m_buttClose_Click);
            // 
            // m_groupEIDTag
            // 
            resources.ApplyResources(this.m_groupEIDTag, "m_groupEIDTag");
            this.m_groupEIDTag.Controls.Add(this.m_buttProtocol);
            this.m_groupEIDTag.Controls.Add(this.m_buttDisconnect);
            this.m_groupEIDTag.Controls.Add(this.m_buttPair);
            this.m_groupEIDTag.Controls.Add(this.m_buttDiscovery);
            this.m_groupEIDTag.Controls.Add(this.listBlutooth);
            this.m_groupEIDTag.Name = "m_groupEIDTag";
            this.m_groupEIDTag.TabStop = false;
            // 
            // m_buttProtocol
            // 
            resources.ApplyResources(this.m_buttProtocol, "m_buttProtocol");
            this.m_buttProtocol.Name = "m_buttProtocol";
            this.m_buttProtocol.Click += new System.EventHandler(this.m_buttConnect_Click);
            // 
            // m_buttDisconnect
            // 
            resources.ApplyResources(this.m_buttDisconnect, "m_buttDisconnect");
            this.m_buttDisconnect.Name = "m_buttDisconnect";
            this.m_buttDisconnect.Click += new System.EventHandler(this.m_buttUnpair_Click);
            // 
            // m_buttPair
            // 
            resources.ApplyResources(this.m_buttPair, "m_buttPair");
            this.m_buttPair.Name = "m_buttPair";
            this.m_buttPair.Click += new System.EventHandler(this.m_buttPair_Click);
            // 
            // m_buttDiscovery
            // 
            resources.ApplyResources(this.m_buttDiscovery, "m_buttDiscovery");
            this.m_buttDiscovery.Name = "m_buttDiscovery";
            this.m_buttDiscovery.Click += new System.EventHandler(this.m_buttDiscovery_Click);
            // 
            // BGW_Connection
            // 
            this.BGW_Connection.WorkerSupportsCancellation = true;
            this.BGW_Connection.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BGW_Connection_DoWork);
            this.BGW_Connection.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BGW_Connection_RunWorkerCompleted);
            // 
            // frmBluetooth
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.m_groupEIDTag);
            this.Controls.Add(this.m_buttClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmBluetooth";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.frmBluetooth_Load);
            this.m_groupEIDTag.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListView listBlutooth;
        private System.Windows.Forms.Button m_buttClose;
        private System.Windows.Forms.ColumnHeader Devices;
        private System.Windows.Forms.ColumnHeader Port;
        private System.Windows.Forms.ColumnHeader Address;
        private System.Windows.Forms.GroupBox m_groupEIDTag;
        private System.Windows.Forms.Button m_buttPair;
        private System.Windows.Forms.Button m_buttDiscovery;
        private System.Windows.Forms.ImageList m_imageList_Bluetooth;
        private System.ComponentModel.BackgroundWorker bg_Devices;
        private System.ComponentModel.BackgroundWorker BGW_Connection;
        private System.Windows.Forms.Button m_buttProtocol;
        private System.Windows.Forms.Button m_buttDisconnect;
    }
}
