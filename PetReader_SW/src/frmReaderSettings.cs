/*
 * Shows the active reader's configuration as grouped input controls and lets staff write changed
 * values back, restore factory defaults and start reader tasks. Configuration is read on a
 * background thread tracked by reader_thread, and the result is passed back to the UI thread to
 * build the layout; only one read runs at a time. Each input is wrapped in a ConfigUI whose
 * InputModified event turns Apply on while any control is modified. Applying compares each
 * control's value with the variable's value and writes only those that differ. After Loaded, the
 * form reloads whenever the manager's active reader changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using System.Text;
using GarlaFen;
using PetReader_SW.Properties;

namespace PetReader_SW
{
    public class frmReaderSettings : Form
    {
        /// <summary>
        /// The reader this form works on; load_reader fetches it again from the manager, so it can
        /// change while the form is open.
        /// </summary>
        ReaderProtocol reader;
        /// <summary>
        /// Set by Loaded and cleared by Unload; active-device changes reload the form only while it
        /// is true.
        /// </summary>
        bool loaded;
        /// <summary>
        /// Non-null and alive while a configuration read is running; set back to null once the
        /// result has been handled on the UI thread.
        /// </summary>
        Thread reader_thread;
        const int maxColItems = 15;
        /// <summary>
        /// The reprogrammable part picked by the last update button click.
        /// </summary>
        IReaderReprogram update;

        bool Basic = true;
        List<IConfigVariable> config_list = new List<IConfigVariable>();
        /// <summary>
        /// One wrapper per shown variable, rebuilt by LoadConfigBasic; Apply and the modified check
        /// walk this list.
        /// </summary>
        List<ConfigUI> config_controls = new List<ConfigUI>();

        private System.ComponentModel.IContainer components = null;
        private Button btnOk;
        private Button btnCancel;
        private Button btnApplySettings;
        private Panel panelBasicConfig;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanelBottomBar;
        private ProgressBar progressBar;
        private Button btnDefaults;
        private FlowLayoutPanel flowLayoutPanelTasks;

        public frmReaderSettings()
        {
            InitializeComponent();

            reader = ReaderManager.Instance.ActiveDevice;
            ReaderManager.Instance.ActiveDeviceChange += Instance_ActiveDeviceChange;
        }

        private void display_buttons(bool enable)
        {
            if (!enable)
            {
                btnApplySettings.Enabled = false;
            }
        }

        /// <summary>
        /// The manager can raise this from a background thread, so the call is posted to the UI
        /// thread before any control is touched.
        /// </summary>
        void Instance_ActiveDeviceChange(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((EventHandler)Instance_ActiveDeviceChange, new object[] { sender, e });
                return;
            }
            if (loaded)
            {
                load_reader();
            }
        }

        /// <summary>
        /// Call once the form is shown; from then on active-device changes reload it.
        /// </summary>
        public void Loaded()
        {
            load_reader();
            loaded = true;
        }

        /// <summary>
        /// Turns Apply off, fetches the active reader and, if there is none, empties the window and
        /// stops. It makes a button for each updateable part and each action task and a check box
        /// for each option task in the tasks panel, linking each to its object through Tag. For
        /// configuration readers it then starts the background read.
        /// </summary>
        void load_reader()
        {
            display_buttons(false);

            reader = ReaderManager.Instance.ActiveDevice;
            flowLayoutPanelTasks.Controls.Clear();
            if (reader == null) { panelBasicConfig.Controls.Clear(); config_controls.Clear(); return; }
            foreach (var dev in reader.Updateables())
            {
                var button = new Button() { Text = dev.Name + " Update", AutoSize = true, Margin = new Padding(10), Font = new Font(FontFamily.GenericSansSerif, 10), Tag = dev };
                button.Click += btnUpdate_Click;
                flowLayoutPanelTasks.Controls.Add(button);
            }
            foreach (var task in reader.ReaderTasks())
            {
                if (task is ReaderProtocol.ActionTask)
                {
                    var button = new Button() { Text = task.Name, AutoSize = true, Margin = new Padding(10), Font = new Font(FontFamily.GenericSansSerif, 10), Tag = task };
                    button.Click += action_Click;
                    flowLayoutPanelTasks.Controls.Add(button);
                }
                else if (task is ReaderProtocol.OptionTask)
                {
                    var option = new CheckBox() { Text = task.Name, Checked = ((ReaderProtocol.OptionTask)task).Value, AutoSize = true, Margin = new Padding(10), Font = new Font(FontFamily.GenericSansSerif, 10), Tag = task };
                    option.CheckedChanged += option_CheckedChanged;
                    flowLayoutPanelTasks.Controls.Add(option);
                }
            }

            if (reader is IReaderConfig)
            {
                StartLoadReaderConfiguration();
            }
        }

        /// <summary>
        /// Returns false, leaving the form loaded, while a configuration read is still running, so
        /// the caller can try again later.
        /// </summary>
        public bool Unload()
        {
            if (reader_thread != null && reader_thread.IsAlive)
            {
                return false;
            }
            loaded = false;
            return true;
        }

        #region General Methods
        
        /// <summary>
        /// The task runs on a background thread so the window stays responsive; task_complete runs
        /// after DoTask returns and ends the reader's TaskMessage subscription made here.
        /// </summary>
        void action_Click(object sender, EventArgs e)
        {
            if (sender is Button)
            {
                var btn = (Button)sender;
                if (btn.Tag is ReaderProtocol.ActionTask)
                {
                    var task = (ReaderProtocol.ActionTask)btn.Tag;
                    var dev = reader;
                    dev.TaskMessage += reader_TaskMessage;
                    var new_thread = new Thread(
                        () =>
                        {
                            task.DoTask();
                            task_complete(dev);
                        }
                        );
                    new_thread.IsBackground = true;
                    new_thread.Start();
                }
            }
        }

        /// <summary>
        /// Task messages waiting to be shown; the first one is the message on screen.
        /// </summary>
        Queue<string> task_messages = new Queue<string>();

        /// <summary>
        /// Posted with BeginInvoke, so the task never waits for the user. A message that comes while
        /// another is on screen is queued and shown after it, so they appear in the order sent.
        /// </summary>
        void reader_TaskMessage(string obj)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(() => reader_TaskMessage(obj)));
                return;
            }
            task_messages.Enqueue(obj);
            if (task_messages.Count > 1) return;
            while (task_messages.Count > 0)
            {
                MessageBox.Show(this, task_messages.Peek(), Resource_Labels.ConfigRS420_m_general, MessageBoxButtons.OK, MessageBoxIcon.Information);
                task_messages.Dequeue();
            }
        }

        void task_complete(ReaderProtocol dev)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(() => task_complete(dev)));
                return;
            }
            dev.TaskMessage -= reader_TaskMessage;
        }

        /// <summary>
        /// Writes the new check state straight to the option task's Value as soon as it is toggled.
        /// </summary>
        void option_CheckedChanged(object sender, EventArgs e)
        {
            if (sender is CheckBox)
            {
                var check = (CheckBox)sender;
                if (check.Tag is ReaderProtocol.OptionTask)
                {
                    ((ReaderProtocol.OptionTask)check.Tag).Value = check.Checked;
                }
            }
        }

        /// <summary>
        /// Does nothing without a reader or while a read is alive, so repeated calls never start
        /// two reads.
        /// </summary>
        void StartLoadReaderConfiguration()
        {
            if (reader == null)
            {
                return;
            }
            if (reader_thread != null && reader_thread.IsAlive)
            {
                return;
            }
            SetBusyState(true);
            display_buttons(false);
            reader_thread = new Thread(
                download_config_thread
                );
            reader_thread.IsBackground = true;
            reader_thread.Start();
        }

        void SetBusyState(bool bBusy)
        {
            if (bBusy)
            {
                progressBar.Style = ProgressBarStyle.Marquee;
                progressBar.MarqueeAnimationSpeed = 10;
            }
            else
            {
                progressBar.Style = ProgressBarStyle.Continuous;
            }
        }


        /// <summary>
        /// Runs on reader_thread. An exception is turned into the message passed on, so a failed
        /// read ends up as a dialog.
        /// </summary>
        void download_config_thread()
        {
            bool success;
            string message;
            success = false;
            message = null;
            config_list.Clear();
            try
            {
                config_list.AddRange(((IReaderConfig)reader).GetVariables());
                success = true;
            }
            catch (Exception ex)
            {
                config_list.Clear();
                message = "Download configuration failed." + Environment.NewLine + ex.Message;
            }
            download_config_complete(success, message);
        }

        /// <summary>
        /// Posts itself to the UI thread, then ends the busy state and either builds the layout or
        /// shows the error. reader_thread is cleared last, after which Unload succeeds and a new
        /// read may start.
        /// </summary>
        void download_config_complete(bool success, string message)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() => download_config_complete(success, message)));
                return;
            }
            SetBusyState(false);
            if (success)
            {
                //Initial Display
                if (Basic) { LoadConfigBasic(); }
                display_buttons(true);
            }
            else
            {
                MessageBox.Show(this, message, "Config Read Error");
            }
            reader_thread = null;
        }
        #endregion

        #region V1 and V5 Config Methods
        /// <summary>
        /// Builds one group box per distinct Group and stacks each variable's control below the one
        /// before. A new group starts 20 high, so its first control goes at y = 20; a control 25
        /// high moves the next one to 20 + 25 + 5 = 50.
        /// </summary>
        void LoadConfigBasic()
        {
            config_controls.Clear();

            panelBasicConfig.Dock = DockStyle.Fill;

            Dictionary<string, GroupBox> groups = new Dictionary<string, GroupBox>();
            GroupBox group = null;
            int Space = 10;
            int TotalXLength = 0;
            int ControlY;
            foreach (var cfg in ((IReaderConfig)reader).GetBasicVariables())
            {

                ConfigUI ui = new ConfigUI(cfg);
                ui.InputModified += ui_InputModified;
                config_controls.Add(ui);

                if (groups.ContainsKey(cfg.Group))
                {
                    group = groups[cfg.Group];
                }
                else
                {
                    group = new GroupBox() { Text = cfg.Group, Height = 20 };
                    groups.Add(cfg.Group, group);
                }
                
                ControlY = group.Height;
                ui.InputControl.Location = new Point(Space, ControlY);
                // Invoke runs the add on the form's thread; from the UI thread it runs at once.
                this.Invoke((MethodInvoker)(() => group.Controls.Add(ui.InputControl)));

                #region Check
                ControlY += ui.InputControl.Height + 5;
                group.Height = ControlY;
                if (ui.InputControl.Width > TotalXLength) 
                { 
                    TotalXLength = ui.InputControl.Width; 
                }
                #endregion Check
            }
            // Old groups are disposed and removed first. Groups stack from y = 10, each 10 taller
            // than its content and 20 apart, and all are as wide as the widest control plus 20;
            // heights 50 and 80 become 60 and 90, placed at y = 10 and y = 90.
            foreach (Control old in panelBasicConfig.Controls.Cast<Control>().ToList())
                old.Dispose();
            panelBasicConfig.Controls.Clear();
            int GroupY = 10;
            foreach (var groupBox in groups.Values)
            {
                panelBasicConfig.Controls.Add(groupBox);

                groupBox.Location = new Point(10, GroupY);
                groupBox.Width = TotalXLength + 20;
                groupBox.Height = groupBox.Height + 10;
                GroupY = GroupY + groupBox.Height + 20;
            }

        }

        /// <summary>
        /// Apply stays on while at least one control reports Modified.
        /// </summary>
        void ui_InputModified(object sender, EventArgs e)
        {
            btnApplySettings.Enabled = (from x in config_controls where x.Modified == true select x).Count() > 0;
        }

        /// <summary>
        /// Lists the changed variables and writes them only after Yes. Variables with ID 0 are
        /// skipped. ASCII input is wrapped in quotes before it is compared with the variable's
        /// value, so the text ab is compared as "ab". A control with an error shows a message and
        /// is left out, while the others go on.
        /// </summary>
        private void m_buttApply_Click(object sender, EventArgs e)
        {
            var message = new StringBuilder();
            int changeCount = 0;
            var configChanges = new Dictionary<ConfigUI, string>();

            message.Append(Resource_Labels.ConfigRS420_m_buttSaveConfig + Environment.NewLine + Environment.NewLine);
            foreach (var x in config_controls)
            {
                if (x.Variable.ID != 0)
                {
                    var value = ((IVariableControl)x.InputControl).Value;
                    if (x.Variable.Type == ConfigVariableType.String)
                    {
                        value = "\"" + value + "\"";
                    }
                    if (((IVariableControl)x.InputControl).Error)
                    {
                        MessageBox.Show("There is an error at " + x.Variable.Name + ".\r\nFix the errors and try again.", "Errors", MessageBoxButtons.OK);
                    }
                    else if (value.Trim() != x.Variable.Value.Trim())
                    {
                        configChanges.Add(x, value);
                        message.Append(x.Variable.Name + " = " + value + Environment.NewLine);
                    }
                }
            }

            DialogResult r = MessageBox.Show(this, message.ToString(), Resource_Labels.ConfigRS420_m_general, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (r != DialogResult.Yes) { return; }
            
            // Value is set before SetVariable and put back if the write fails, so a later Apply
            // sends it again; only successful writes clear the modified mark and count.
            foreach (var v in configChanges)
            {
                string old_value = v.Key.Variable.Value;
                v.Key.Variable.Value = v.Value;
                if (((IReaderConfig)reader).SetVariable(v.Key.Variable))
                {
                    v.Key.ResetModified();
                    changeCount++;
                }
                else
                {
                    v.Key.Variable.Value = old_value;
                }
            }
            if (changeCount > 0)
            {
                MessageBox.Show(this, Resource_Labels.ConfigRS420_m_update, Resource_Labels.ConfigRS420_m_general, MessageBoxButtons.OK, MessageBoxIcon.Information);
                btnApplySettings.Enabled = false;
            }
        }

        #endregion

        private void m_buttDateTime_Click_1(object sender, EventArgs e)
        {
        }

        #region Fun Update, Cancel and Other
        /// <summary>
        /// Read reprogrammable device firmware versions
        /// </summary>
        void btnUpdate_Click(object sender, EventArgs e)
        {
            if (!(sender is Button)) return;
            if (!(((Button)sender).Tag is IReaderReprogram)) return;
            update = (IReaderReprogram)((Button)sender).Tag;
            update.GetCurrentVersion();
            // ModifierKeys must equal Shift exactly, so Shift with Ctrl held does not start
            // reprogramming.
            if (ModifierKeys == Keys.Shift)
            {
                update.StartReprogram("");
            }
        }

        /// <summary>
        /// The closed window stops following the active reader and its task messages. When no reader
        /// is active on close, the last good connection is tested again in the background.
        /// </summary>
        private void frmReaderSettings_FormClosed(object sender, FormClosedEventArgs e)
        {
            ReaderManager.Instance.ActiveDeviceChange -= Instance_ActiveDeviceChange;
            if (reader != null) reader.TaskMessage -= reader_TaskMessage;
            if (ReaderManager.Instance.ActiveDevice == null)
            {
                ReaderManager.Instance.ReconnectLastConnection();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Writes the changes without asking first, then closes.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            btnApplySettings_Click(sender, e);
            Close();
        }
        #endregion  //Fun Update, Cancel and Other

        private void frmReaderSettings_Load(object sender, EventArgs e)
        {
            load_reader();
        }

        /// <summary>
        /// Finds changes the same way as m_buttApply_Click but writes them without asking, showing
        /// progress on the bar.
        /// </summary>
        private void btnApplySettings_Click(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((EventHandler)btnApplySettings_Click, new object[] { sender, e });
                return;
            }
            var message = new StringBuilder();

            int changeCount = 0;
            var configChanges = new Dictionary<ConfigUI, string>();

            message.Append(Resource_Labels.ConfigRS420_m_buttSaveConfig + Environment.NewLine + Environment.NewLine);
            foreach (var x in config_controls)
            {
                if (x.Variable.ID != 0)
                {
                    var value = ((IVariableControl)x.InputControl).Value;
                    if (x.Variable.Type == ConfigVariableType.String)
                    {
                        value = "\"" + value + "\"";
                    }
                    if (((IVariableControl)x.InputControl).Error)
                    {
                        MessageBox.Show("There is an error at " + x.Variable.Name + ".\r\nFix the errors and try again.", "Errors", MessageBoxButtons.OK);
                    }
                    else if (value.Trim() != x.Variable.Value.Trim())
                    {
                        configChanges.Add(x, value);
                            message.Append(x.Variable.Name + " = " + value + Environment.NewLine);
                    }
                }
            }
            // The maximum is the number of changes. The bar steps once before any write, then once
            // per success while below the maximum, so with 3 changes it shows 1 first and then 2,
            // 3, 3.
            progressBar.Style = ProgressBarStyle.Continuous;
            progressBar.Maximum = configChanges.Count;
            progressBar.Value = 0;
            progressBar.Step = 1;
            progressBar.PerformStep();
            foreach (var v in configChanges)
            {
                // A failed write puts the old value back, so a later Apply sends the entry again.
                string old_value = v.Key.Variable.Value;
                v.Key.Variable.Value = v.Value;
                if (((IReaderConfig)reader).SetVariable(v.Key.Variable))
                {
                    v.Key.ResetModified();
                    changeCount++;
                    if (progressBar.Value < progressBar.Maximum)
                    {
                        progressBar.PerformStep();
                    }
                }
                else
                {
                    v.Key.Variable.Value = old_value;
                }
            }
            if (changeCount > 0)
            {
                MessageBox.Show(this, Resource_Labels.MessageBoxConfigUpdated_text, Resource_Labels.MessageBoxConfigUpdated_title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                btnApplySettings.Enabled = false;
            }
            progressBar.Value = 0;
        }

        /// <summary>
        /// After OK, readers without configuration skip the factory reset but are still reloaded.
        /// </summary>
        private void btnDefaults_Click(object sender, EventArgs e)
        {
            DialogResult r = MessageBox.Show(Resource_Labels.MessageBoxLoadDefaults_text, Resource_Labels.MessageBoxLoadDefaults_title, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (r == System.Windows.Forms.DialogResult.OK)
            {
                if (reader is IReaderConfig)
                {
                    ((IReaderConfig)reader).ApplyFormat(PredefinedConfigs.FactoryDefaults);
                }
                load_reader();
            }
        }

        /// <summary>
        /// Waits until the configuration read has ended; when reader_thread is null, the exception
        /// from IsAlive is caught and closing goes on.
        /// </summary>
        private void frmReaderSettings_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                do { } while (reader_thread.IsAlive);
            }
            catch { }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The bottom bar holds, from column 0, the progress bar, Defaults, Apply, OK and Cancel;
        /// texts and sizes come from the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmReaderSettings));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnApplySettings = new System.Windows.Forms.Button();
            this.panelBasicConfig = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelBottomBar = new System.Windows.Forms.TableLayoutPanel();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.btnDefaults = new System.Windows.Forms.Button();
            this.flowLayoutPanelTasks = new System.Windows.Forms.FlowLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanelBottomBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnApplySettings
            // 
            resources.ApplyResources(this.btnApplySettings, "btnApplySettings");
            this.btnApplySettings.Name = "btnApplySettings";
            this.btnApplySettings.UseVisualStyleBackColor = true;
            this.btnApplySettings.Click += new System.EventHandler(this.btnApplySettings_Click);
            // 
            // panelBasicConfig
            // 
            resources.ApplyResources(this.panelBasicConfig, "panelBasicConfig");
            this.panelBasicConfig.Name = "panelBasicConfig";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanelBottomBar, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanelTasks, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.panelBasicConfig, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanelBottomBar
            // 
            resources.ApplyResources(this.tableLayoutPanelBottomBar, "tableLayoutPanelBottomBar");
            this.tableLayoutPanelBottomBar.Controls.Add(this.btnApplySettings, 2, 0);
            this.tableLayoutPanelBottomBar.Controls.Add(this.btnOk, 3, 0);
            this.tableLayoutPanelBottomBar.Controls.Add(this.btnCancel, 4, 0);
            this.tableLayoutPanelBottomBar.Controls.Add(this.progressBar, 0, 0);
            this.tableLayoutPanelBottomBar.Controls.Add(this.btnDefaults, 1, 0);
            this.tableLayoutPanelBottomBar.Name = "tableLayoutPanelBottomBar";
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Name = "progressBar";
            // 
            // btnDefaults
            // 
            resources.ApplyResources(this.btnDefaults, "btnDefaults");
            this.btnDefaults.Name = "btnDefaults";
            this.btnDefaults.UseVisualStyleBackColor = true;
            this.btnDefaults.Click += new System.EventHandler(this.btnDefaults_Click);
            // 
            // flowLayoutPanelTasks
            // 
            resources.ApplyResources(this.flowLayoutPanelTasks, "flowLayoutPanelTasks");
            this.flowLayoutPanelTasks.Name = "flowLayoutPanelTasks";
            // 
            // frmReaderSettings
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "frmReaderSettings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmReaderSettings_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmReaderSettings_FormClosed);
            this.Load += new System.EventHandler(this.frmReaderSettings_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanelBottomBar.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
