/*
 * Checks a server for a newer version on a background thread, then shows the result, the release
 * notes and an install button in this window. The constructor creates the window's handle,
 * subscribes to the shared SoftwareUpdater's Progress and DownloadComplete events and starts the
 * check at once.
 * Worker-thread results and updater events all pass through BeginInvoke before they touch any
 * control. The check stores the update it found, and the install click later reads it to start the
 * download. A successful download is passed on to subscribers through UpdateDownloaded.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace PetReader_SW
{
    /// <summary>
    ///     Summary description for frmSoftwareUpdate.
    /// </summary>
    public class frmSoftwareUpdate : Form
    {
        /// <summary>
        /// Supplied by the caller; the form only calls FindUpdate and StartDownload on it and
        /// listens to its events.
        /// </summary>
        private readonly SoftwareUpdater updater;
        private Thread work_thread;
        private IContainer components;


        public frmSoftwareUpdate(SoftwareUpdater updater, string info)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            this.updater = updater;
            lblCurrentVersion.Text = info;
            // These handlers may run on a thread other than the UI thread, so each one first
            // re-posts itself through BeginInvoke; Dispose removes them.
            updater.Progress += updater_Progress;
            updater.DownloadComplete += updater_DownloadComplete;
            // A check may end before ShowDialog shows the window: with the handle made here,
            // InvokeRequired is true on the check's thread and its result is posted to this one.
            CreateHandle();
            start_update_check();
        }

        /// <summary>
        /// Set only when a check finds an update; the install button that leads to
        /// start_update_download is shown only in that case.
        /// </summary>
        private SoftwareUpdater.UpdateInformation available_update { get; set; }

        public event EventHandler<DownloadCompleteEventArgs> UpdateDownloaded;

        /// <summary>
        /// Puts the window in a waiting state with a marquee bar, hidden result labels and both
        /// buttons disabled until find_updates_complete enables them again.
        /// </summary>
        private void start_update_check()
        {
            // Disable button "update".
            lblProgress.Text = Resource_Labels.LblCheckingUpdates;
            progressBar1.Visible = true;
            progressBar1.Style = ProgressBarStyle.Marquee;
            mU_buttInstall.Enabled = false;
            label4.Visible = false;
            lblLastestVersion.Visible = false;
            lblUpdateMessage.Visible = false;
            okButton.Enabled = false;

            //form with thread work
            work_thread = new Thread(find_updates_thread);
            // A background thread, so a check still waiting on the server does not keep the
            // process alive after the last foreground thread ends.
            work_thread.IsBackground = true;
            work_thread.Start();
        }

        private void find_updates_thread()
        {
            SoftwareUpdater.UpdateInformation update;
            // Runs on the worker thread; find_updates_complete moves itself onto the UI thread
            // before it uses the result.
            var found = updater.FindUpdate(out update);
            find_updates_complete(found, update);
        }

        private void find_updates_complete(bool update_available, SoftwareUpdater.UpdateInformation update)
        {
            // A window closed before the check returned takes no result.
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                // Queues the same call with the same arguments on the UI thread and returns at
                // once, so the worker thread ends without waiting for the UI.
                BeginInvoke(new MethodInvoker(() => find_updates_complete(update_available, update)));
                return;
            }
            // Enabled here but visible only when an update exists, so it can be clicked only in
            // that case.
            mU_buttInstall.Enabled = true;
            mU_buttInstall.Visible = update_available;
            lblUpdateMessage.Visible = true;
            okButton.Enabled = true;

            label4.Visible = update_available;
            lblLastestVersion.Visible = update_available;
            progressBar1.Visible = false;
            lblProgress.Text = "";
            lblLastestVersion.Text = update.Version;
            if (update_available)
            {
                available_update = update;
                release_notes.Text = update.Message;

                lblUpdateMessage.Text = Resource_Labels.MessageUpdateSoftware_new;
            }
            else
            {
                // No update leaves two outcomes: if the server reported a version, the "no update"
                // text is shown; if there is no version at all, it is shown as a connection
                // failure.
                if (update.Version != null)
                {
                    lblUpdateMessage.Text = Resource_Labels.MessageUpdateSoftware_without;
                }
                else
                {
                    lblUpdateMessage.Text = "Error: Cannot connect to the server";
                }
            }
        }

        private void start_update_download()
        {
            updater.StartDownload(available_update.FileUri);
        }

        private void updater_DownloadComplete(object sender, DownloadCompleteEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => updater_DownloadComplete(sender, e)));
                return;
            }
            okButton.Enabled = true;
            // On success the same event args go to UpdateDownloaded subscribers; on failure the
            // error text replaces the release notes.
            if (e.Successful)
            {
                lblProgress.Text = Resource_Labels.LblDownloadComplete;
                UpdateDownloaded(this, e);
            }
            else
            {
                release_notes.Text = e.Error;
                lblProgress.Text = Resource_Labels.LblDownloadFailed;
            }
        }

        private void updater_Progress(object sender, DownloadProgressChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => updater_Progress(sender, e)));
                return;
            }
            // Replaces the marquee style left from the check; values are applied only once the
            // total size is known and positive.
            progressBar1.Style = ProgressBarStyle.Blocks;
            if ((int) e.TotalBytesToReceive > 0)
            {
                progressBar1.Maximum = (int) e.TotalBytesToReceive;
                progressBar1.Value = (int) e.BytesReceived;
                // Integer division by 1000, e.g. 2,500,000 of 5,000,000 bytes shows "2500/5000
                // kB".
                lblProgress.Text = (e.BytesReceived/1000) + "/" + (e.TotalBytesToReceive/1000) + " kB";
            }
        }

        private void mU_buttInstall_Click(object sender, EventArgs e)
        {
            // The install button is never enabled again, and the check runs only from the
            // constructor, so each window starts at most one download.
            okButton.Enabled = false;
            mU_buttInstall.Enabled = false;
            // Shows an empty bar until the first progress event sets the real byte total.
            progressBar1.Value = 0;
            progressBar1.Maximum = 100;
            progressBar1.Visible = true;
            lblProgress.Text = "";
            lblProgress.Visible = true;
            start_update_download();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                updater.Progress -= updater_Progress;
                updater.DownloadComplete -= updater_DownloadComplete;
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof (frmSoftwareUpdate));
            ultraGroupBox1 = new GroupBox();
            release_notes = new RichTextBox();
            lblProgress = new Label();
            pictureBox1 = new PictureBox();
            label4 = new Label();
            progressBar1 = new ProgressBar();
            mU_buttInstall = new Button();
            lblLastestVersion = new Label();
            lblUpdateMessage = new Label();
            lblCurrentVersion = new Label();
            okButton = new Button();
            ultraGroupBox1.SuspendLayout();
            ((ISupportInitialize) (pictureBox1)).BeginInit();
            SuspendLayout();
            // 
            // ultraGroupBox1
            // 
            resources.ApplyResources(ultraGroupBox1, "ultraGroupBox1");
            ultraGroupBox1.Controls.Add(release_notes);
            ultraGroupBox1.Controls.Add(lblProgress);
            ultraGroupBox1.Controls.Add(pictureBox1);
            ultraGroupBox1.Controls.Add(label4);
            ultraGroupBox1.Controls.Add(progressBar1);
            ultraGroupBox1.Controls.Add(mU_buttInstall);
            ultraGroupBox1.Controls.Add(lblLastestVersion);
            ultraGroupBox1.Controls.Add(lblUpdateMessage);
            ultraGroupBox1.Name = "ultraGroupBox1";
            ultraGroupBox1.TabStop = false;
            // 
            // release_notes
            // 
            resources.ApplyResources(release_notes, "release_notes");
            release_notes.BackColor = Color.White;
            release_notes.Name = "release_notes";
            release_notes.ReadOnly = true;
            release_notes.TabStop = false;
            // 
            // lblProgress
            // 
            resources.ApplyResources(lblProgress, "lblProgress");
            lblProgress.Name = "lblProgress";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(pictureBox1, "pictureBox1");
            pictureBox1.BackColor = Color.Transparent;
            pictureBox1.Name = "pictureBox1";
            pictureBox1.TabStop = false;
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.BackColor = Color.Transparent;
            label4.Name = "label4";
            // 
            // progressBar1
            // 
            resources.ApplyResources(progressBar1, "progressBar1");
            progressBar1.Name = "progressBar1";
            // 
            // mU_buttInstall
            // 
            resources.ApplyResources(mU_buttInstall, "mU_buttInstall");
            mU_buttInstall.BackColor = Color.Transparent;
            mU_buttInstall.Name = "mU_buttInstall";
            mU_buttInstall.UseVisualStyleBackColor = false;
            mU_buttInstall.Click += mU_buttInstall_Click;
            // 
            // lblLastestVersion
            // 
            resources.ApplyResources(lblLastestVersion, "lblLastestVersion");
            lblLastestVersion.BackColor = Color.Transparent;
            lblLastestVersion.Name = "lblLastestVersion";
            // 
            // lblUpdateMessage
            // 
            resources.ApplyResources(lblUpdateMessage, "lblUpdateMessage");
            lblUpdateMessage.BackColor = Color.Transparent;
            lblUpdateMessage.Name = "lblUpdateMessage";
            // 
            // lblCurrentVersion
            // 
            resources.ApplyResources(lblCurrentVersion, "lblCurrentVersion");
            lblCurrentVersion.BackColor = Color.Transparent;
            lblCurrentVersion.Name = "lblCurrentVersion";
            // 
            // okButton
            // 
            resources.ApplyResources(okButton, "okButton");
            okButton.DialogResult = DialogResult.Cancel;
            okButton.Name = "okButton";
            okButton.Click += okButton_Click;
            // 
            // frmSoftwareUpdate
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Dpi;
            Controls.Add(okButton);
            Controls.Add(lblCurrentVersion);
            Controls.Add(ultraGroupBox1);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmSoftwareUpdate";
            ShowIcon = false;
            ShowInTaskbar = false;
            ultraGroupBox1.ResumeLayout(false);
            ultraGroupBox1.PerformLayout();
            ((ISupportInitialize) (pictureBox1)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        #region Controls

        /// <summary>
        /// The field names match the resource keys used in InitializeComponent, and
        /// LangManager.ApplyCulture relies on this when it looks up "&lt;field&gt;.Text",
        /// ".Location" and ".Size".
        /// </summary>
        private GroupBox ultraGroupBox1;
        private Label label4;
        private ProgressBar progressBar1;
        private Button mU_buttInstall;
        private Label lblLastestVersion;
        private Label lblUpdateMessage;
        private Label lblCurrentVersion;
        private PictureBox pictureBox1;
        private Button okButton;
        private Label lblProgress;
        private RichTextBox release_notes;

        #endregion
    }
}
