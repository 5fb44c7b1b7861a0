/*
 * The main window: a menu that switches between the connection, device and settings screens,
 * re-reads the device and sets the HART debug log; one content panel holding the three screens,
 * one shown at a time; the terminal; and a status bar with the connection picture, the running
 * operation, its progress, a stop button and the device status byte. It creates DeviceData and
 * CommandHART, which reach the screens and these controls through it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RotameterTools.Properties;

namespace RotameterTools
{
    /// <summary>
    /// Owns the device copy and the command wrappers as public fields; each screen gets this window
    /// in its constructor and reaches the link, the other screens and the status-bar controls
    /// through it.
    /// </summary>
    public class MainForm : Form
    {
        public DeviceData deviceData;
        public CommandHART cmd_hart;
        public ConnectForm connect_form;
        public DeviceForm device_form;
        public SettingForm setting_form;

        /// <summary>
        /// Creates the device copy and the command wrappers before the screens, which bind to the
        /// device copy's lists. The window starts locked, on the connection screen.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            // DeviceForm's constructor reads main.deviceData.AlarmCode_list, so creating
            // device_form before this line would throw a NullReferenceException.
            deviceData = new DeviceData(this);
            cmd_hart = new CommandHART(this);
            connect_form = new ConnectForm(this);
            device_form = new DeviceForm(this);
            setting_form = new SettingForm(this);
            // Each screen becomes a borderless child that fills panel_Content. TopLevel must be
            // false first, since adding a top-level form to a control collection throws
            // ArgumentException. All three screens overlap, so visibility alone decides which one
            // shows.
            foreach (Form screen in new Form[] { connect_form, device_form, setting_form })
            {
                screen.TopLevel = false;
                screen.FormBorderStyle = FormBorderStyle.None;
                screen.Dock = DockStyle.Fill;
                panel_Content.Controls.Add(screen);
            }
            // Device, settings and re-read stay disabled until UnLockMenu; the connection and
            // debug items are not touched by LockMenu.
            LockMenu();
            ShowScreen(connect_form);
        }

        /// <summary>
        /// Shows one screen; the others in the content panel get Visible false.
        /// </summary>
        private void ShowScreen(Form screen)
        {
            // Compares every child of panel_Content with the given screen, so passing a form that
            // is not in the panel hides all three.
            foreach (Control f in panel_Content.Controls)
            {
                f.Visible = f == screen;
            }
        }

        public void UpdateDeviceStatus(byte status)
        {
            // Shows two upper-case hex digits: a status of 10 shows "Статус: 0x0A".
            label_DeviceStatus.Text = "Статус: 0x" + status.ToString("X2");
        }

        /// <summary>
        /// Both UpdateData calls set control properties, so this must run on the window's thread.
        /// </summary>
        public void UpdateVisibleData()
        {
            device_form.UpdateData();
            setting_form.UpdateData();
        }

        public void PictureConnectStatus(bool connected)
        {
            pictureBox_Connect.Image = connected ? Resources.switch_on : Resources.switch_off;
        }

        public void LockMenu()
        {
            toolStripMenuItem_Device.Enabled = false;
            toolStripMenuItem_Settings.Enabled = false;
            toolStripMenuItem_ReRead.Enabled = false;
        }

        public void UnLockMenu()
        {
            toolStripMenuItem_Device.Enabled = true;
            toolStripMenuItem_Settings.Enabled = true;
            toolStripMenuItem_ReRead.Enabled = true;
        }

        /// <summary>
        /// Reading Handle creates the settings screen's window handle; Invoke and BeginInvoke throw
        /// InvalidOperationException on a control whose handle has not been created.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // The calibration worker invokes on the settings screen before it may have been shown.
            IntPtr handle = setting_form.Handle;
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes the port only when it is open, so closing the window while disconnected makes
            // no port call.
            if (deviceData.hart.IsOpen) deviceData.ClosePort();
        }

        private void toolStripMenuItem_Connect_Click(object sender, EventArgs e)
        {
            ShowScreen(connect_form);
        }

        private void toolStripMenuItem_Device_Click(object sender, EventArgs e)
        {
            ShowScreen(device_form);
        }

        private void toolStripMenuItem_Settings_Click(object sender, EventArgs e)
        {
            ShowScreen(setting_form);
        }

        private void toolStripMenuItem_ReRead_Click(object sender, EventArgs e)
        {
            deviceData.Read_Generic_Data_Device();
        }

        private void toolStripMenuItem_Debug_CheckedChanged(object sender, EventArgs e)
        {
            // CheckOnClick toggles the item, and each toggle copies its state straight into the
            // link's Debug flag.
            deviceData.hart.Debug = toolStripMenuItem_Debug.Checked;
        }

        private void button_StopProcess_Click(object sender, EventArgs e)
        {
            // CancelAsync only sets CancellationPending. WriteDeviceParam_DoWork checks it before
            // each command, so the command in progress still finishes and the run ends with Result
            // false.
            deviceData.device_background_worker.CancelAsync();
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
        /// Menu on top, the screens' panel filling the middle, the terminal and the status bar at
        /// the bottom.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.menuStrip1 = new MenuStrip();
            this.toolStripMenuItem_Connect = new ToolStripMenuItem();
            this.toolStripMenuItem_Device = new ToolStripMenuItem();
            this.toolStripMenuItem_Settings = new ToolStripMenuItem();
            this.toolStripMenuItem_ReRead = new ToolStripMenuItem();
            this.toolStripMenuItem_Debug = new ToolStripMenuItem();
            this.panel_Content = new Panel();
            this.richTextBox_Terminal = new RichTextBox();
            this.panel_Status = new Panel();
            this.pictureBox_Connect = new PictureBox();
            this.label_Status = new Label();
            this.progressBar1 = new ProgressBar();
            this.button_StopProcess = new Button();
            this.label_DeviceStatus = new Label();
            this.menuStrip1.SuspendLayout();
            this.panel_Status.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox_Connect)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.toolStripMenuItem_Connect,
            this.toolStripMenuItem_Device,
            this.toolStripMenuItem_Settings,
            this.toolStripMenuItem_ReRead,
            this.toolStripMenuItem_Debug});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(797, 25);
            this.menuStrip1.TabIndex = 0;
            // 
            // toolStripMenuItem_Connect
            // 
            this.toolStripMenuItem_Connect.Name = "toolStripMenuItem_Connect";
            this.toolStripMenuItem_Connect.Text = "Подключение";
            this.toolStripMenuItem_Connect.Click += new EventHandler(this.toolStripMenuItem_Connect_Click);
            // 
            // toolStripMenuItem_Device
            // 
            this.toolStripMenuItem_Device.Name = "toolStripMenuItem_Device";
            this.toolStripMenuItem_Device.Text = "Прибор";
            this.toolStripMenuItem_Device.Click += new EventHandler(this.toolStripMenuItem_Device_Click);
            // 
            // toolStripMenuItem_Settings
            // 
            this.toolStripMenuItem_Settings.Name = "toolStripMenuItem_Settings";
            this.toolStripMenuItem_Settings.Text = "Настройки";
            this.toolStripMenuItem_Settings.Click += new EventHandler(this.toolStripMenuItem_Settings_Click);
            // 
            // toolStripMenuItem_ReRead
            // 
            this.toolStripMenuItem_ReRead.Name = "toolStripMenuItem_ReRead";
            this.toolStripMenuItem_ReRead.Text = "Перечитать";
            this.toolStripMenuItem_ReRead.Click += new EventHandler(this.toolStripMenuItem_ReRead_Click);
            // 
            // toolStripMenuItem_Debug
            // 
            this.toolStripMenuItem_Debug.CheckOnClick = true;
            this.toolStripMenuItem_Debug.Name = "toolStripMenuItem_Debug";
            this.toolStripMenuItem_Debug.Text = "Отладка";
            this.toolStripMenuItem_Debug.CheckedChanged += new EventHandler(this.toolStripMenuItem_Debug_CheckedChanged);
            // 
            // panel_Content
            // 
            this.panel_Content.Dock = DockStyle.Fill;
            this.panel_Content.Location = new Point(0, 25);
            this.panel_Content.Name = "panel_Content";
            this.panel_Content.Size = new Size(797, 356);
            this.panel_Content.TabIndex = 1;
            // 
            // richTextBox_Terminal
            // 
            this.richTextBox_Terminal.BackColor = SystemColors.Window;
            this.richTextBox_Terminal.Dock = DockStyle.Bottom;
            this.richTextBox_Terminal.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.richTextBox_Terminal.Location = new Point(0, 381);
            this.richTextBox_Terminal.Name = "richTextBox_Terminal";
            this.richTextBox_Terminal.ReadOnly = true;
            this.richTextBox_Terminal.Size = new Size(797, 120);
            this.richTextBox_Terminal.TabIndex = 2;
            this.richTextBox_Terminal.Text = "";
            // 
            // panel_Status
            // 
            this.panel_Status.BorderStyle = BorderStyle.FixedSingle;
            this.panel_Status.Controls.Add(this.label_DeviceStatus);
            this.panel_Status.Controls.Add(this.button_StopProcess);
            this.panel_Status.Controls.Add(this.progressBar1);
            this.panel_Status.Controls.Add(this.label_Status);
            this.panel_Status.Controls.Add(this.pictureBox_Connect);
            this.panel_Status.Dock = DockStyle.Bottom;
            this.panel_Status.Location = new Point(0, 501);
            this.panel_Status.Name = "panel_Status";
            this.panel_Status.Size = new Size(797, 30);
            this.panel_Status.TabIndex = 3;
            // 
            // pictureBox_Connect
            // 
            this.pictureBox_Connect.Dock = DockStyle.Left;
            this.pictureBox_Connect.Image = Resources.switch_off;
            this.pictureBox_Connect.Name = "pictureBox_Connect";
            this.pictureBox_Connect.Size = new Size(36, 28);
            this.pictureBox_Connect.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBox_Connect.TabStop = false;
            // 
            // label_Status
            // 
            this.label_Status.Dock = DockStyle.Left;
            this.label_Status.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label_Status.Name = "label_Status";
            this.label_Status.Size = new Size(300, 28);
            this.label_Status.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // progressBar1
            // 
            this.progressBar1.Dock = DockStyle.Left;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(200, 28);
            this.progressBar1.Visible = false;
            // 
            // button_StopProcess
            // 
            this.button_StopProcess.Dock = DockStyle.Left;
            this.button_StopProcess.Name = "button_StopProcess";
            this.button_StopProcess.Size = new Size(80, 28);
            this.button_StopProcess.Text = "Стоп";
            this.button_StopProcess.UseVisualStyleBackColor = true;
            this.button_StopProcess.Visible = false;
            this.button_StopProcess.Click += new EventHandler(this.button_StopProcess_Click);
            // 
            // label_DeviceStatus
            // 
            this.label_DeviceStatus.Dock = DockStyle.Right;
            this.label_DeviceStatus.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label_DeviceStatus.Name = "label_DeviceStatus";
            this.label_DeviceStatus.Size = new Size(120, 28);
            this.label_DeviceStatus.TextAlign = ContentAlignment.MiddleRight;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(797, 531);
            this.Controls.Add(this.panel_Content);
            this.Controls.Add(this.richTextBox_Terminal);
            this.Controls.Add(this.panel_Status);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.Text = "RotameterTools";
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new EventHandler(this.MainForm_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.panel_Status.ResumeLayout(false);
            ((ISupportInitialize)(this.pictureBox_Connect)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private IContainer components = null;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem toolStripMenuItem_Connect;
        private ToolStripMenuItem toolStripMenuItem_Device;
        private ToolStripMenuItem toolStripMenuItem_Settings;
        private ToolStripMenuItem toolStripMenuItem_ReRead;
        private ToolStripMenuItem toolStripMenuItem_Debug;
        /// <summary>
        /// Added first to Controls, so it docks last and fills what the menu, terminal and status
        /// bar leave.
        /// </summary>
        private Panel panel_Content;
        public RichTextBox richTextBox_Terminal;
        private Panel panel_Status;
        private PictureBox pictureBox_Connect;
        public Label label_Status;
        /// <summary>
        /// The progress bar and stop button start hidden.
        /// </summary>
        public ProgressBar progressBar1;
        public Button button_StopProcess;
        private Label label_DeviceStatus;
    }
}
