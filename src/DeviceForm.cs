/*
 * The device screen: the live values (loop current, percent of range, flow and counter) read once
 * or periodically with command 9, and the device parameters (tag, descriptor, date, message, long
 * tag, PV unit, damping, alarm code, polling address and loop current mode) that the write button
 * sends in seven commands. The DoWork routines here run on DeviceData's worker and touch no
 * control; UpdateData fills the screen from DeviceData on the form's thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace RotameterTools
{
    public class DeviceForm : Form
    {
        MainForm main;

        public DeviceForm(MainForm Main)
        {
            main = Main;
            InitializeComponent();
            comboBox_AlarmCode.DataSource = main.deviceData.AlarmCode_list;
            comboBox_CurrentMode.DataSource = main.deviceData.Off_On_list;
            textBox_Damping.KeyPress += new KeyPressEventHandler(ViewModel.textBoxFLOAT_KeyPress);
            textBox_PollingAddress.KeyPress += new KeyPressEventHandler(ViewModel.textBoxBYTE_KeyPress);
        }

        /// <summary>
        /// Text of a HART unit code from the device copy's unit list; unknown codes give "".
        /// </summary>
        private string UnitText(byte code)
        {
            ComboItem_byte unit = main.deviceData.Unit_HART_list.Find(u => u.Id == code);
            return unit == null ? "" : unit.Text;
        }

        /// <summary>
        /// Fills the shown values and the fields from the device copy.
        /// </summary>
        public void UpdateData()
        {
            _GENERIC_DEVICE_DATA p = main.deviceData.generic_device_params;
            textBox_Current.Text = p.Current.ToString("0.000") + " мА";
            textBox_Percent.Text = p.Pircent.ToString("0.00") + " %";
            textBox_Flow.Text = p.PV_value.ToString("0.000") + " " + UnitText(p.PV_unit_code);
            textBox_Counter.Text = p.SV_value.ToString("0.000") + " " + UnitText(p.SV_unit_code);
            textBox_Tag.Text = p.TAG;
            textBox_Descriptor.Text = p.DESCRIPTION;
            dateTimePicker_Date.Value = p.date;
            textBox_Message.Text = p.MESSAGE;
            textBox_LongTag.Text = p.LONG_TAG;
            main.deviceData.SetComboBoxUnit_List_HART(comboBox_PVUnit, 0);
            textBox_Damping.Text = main.deviceData.Get_FlowDempfing().ToString();
            comboBox_AlarmCode.SelectedIndex = main.deviceData.Get_AlarmCode_forComboBox();
            textBox_PollingAddress.Text = p.PollingAddres.ToString();
            comboBox_CurrentMode.SelectedValue = p.CurrentEna;
        }

        /// <summary>
        /// Reads the live values with command 9 on the worker thread; Result is whether it got a
        /// reply.
        /// </summary>
        public void PeriodReadDeviceVars_backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.ReportProgress(1);
            try
            {
                main.cmd_hart.Command_9_Read_DeviceVariablewhisStatus();
                e.Result = main.deviceData.hart.isDone;
            }
            catch (IOException)
            {
                // The port itself has gone (the modem unplugged): the poll failed.
                e.Result = false;
            }
            worker.ReportProgress(2);
            worker.ReportProgress(3);
        }

        /// <summary>
        /// Writes the device parameters held in the device copy, one command a step; Result is true
        /// when every command got a reply.
        /// </summary>
        public void WriteDeviceParam_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            Action[] steps = {
                main.cmd_hart.Command_18_Write_TAG_DESCR_DATE,
                main.cmd_hart.Command_17_Write_Message,
                main.cmd_hart.Command_22_Write_LongTag,
                main.cmd_hart.Command_35_Write_PV_RANGE_VALUE,
                main.cmd_hart.Command_34_Write_PV_DUMPING_VALUE,
                main.cmd_hart.Command_100_Write_PV_ALARMCODE,
                main.cmd_hart.Command_6_Write_PollingAddres };
            int replies = 0;
            for (int i = 0; i < steps.Length; i++)
            {
                if (worker.CancellationPending) { e.Result = false; return; }
                steps[i]();
                if (main.deviceData.hart.isDone) replies++;
                worker.ReportProgress(i + 1);
            }
            e.Result = replies == steps.Length;
        }

        /// <summary>
        /// The registers that travel in the 16-bit frames (commands 150/151).
        /// </summary>
        public static _VARIABLE[] IntRegisters(_VARIABLE[] vars)
        {
            return Array.FindAll(vars, v => v.Type == "uint16");
        }

        /// <summary>
        /// The registers that travel in the 32-bit frames (commands 152/153).
        /// </summary>
        public static _VARIABLE[] FloatRegisters(_VARIABLE[] vars)
        {
            return Array.FindAll(vars, v => v.Type == "float" || v.Type == "uint32");
        }

        /// <summary>
        /// Reads the whole register table: uint16 registers with command 150, float and uint32
        /// registers with command 153.
        /// </summary>
        public bool Read_DeviceVariable()
        {
            _VARIABLE[] vars = main.deviceData.parameter_var;
            return main.deviceData.Read_DeviceVariable(IntRegisters(vars), FloatRegisters(vars));
        }

        private void checkBox_ReadingDevice_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox_ReadingDevice.Checked)
            {
                timer_Reading.Interval = main.connect_form.UpdateTimeOut;
                timer_Reading.Start();
            }
            else timer_Reading.Stop();
        }

        private void timer_Reading_Tick(object sender, EventArgs e)
        {
            main.deviceData.PeriodReadDeviceVars_for_DeviceForm();
        }

        private void button_Read_Click(object sender, EventArgs e)
        {
            main.deviceData.ReadDeviceVars_for_DeviceForm();
        }

        /// <summary>
        /// Copies the fields into the device copy and writes them; an entry that does not parse
        /// keeps the value held before.
        /// </summary>
        private void button_Write_Click(object sender, EventArgs e)
        {
            _GENERIC_DEVICE_DATA p = main.deviceData.generic_device_params;
            p.TAG = textBox_Tag.Text;
            p.DESCRIPTION = textBox_Descriptor.Text;
            p.date = dateTimePicker_Date.Value;
            p.MESSAGE = textBox_Message.Text;
            p.LONG_TAG = textBox_LongTag.Text;
            if (comboBox_PVUnit.SelectedValue != null) p.PV_unit_code = (byte)comboBox_PVUnit.SelectedValue;
            float damping;
            if (float.TryParse(textBox_Damping.Text, out damping)) main.deviceData.Set_FlowDempfing(damping);
            main.deviceData.Set_AlarmCode_forHART(comboBox_AlarmCode.SelectedIndex);
            byte address;
            if (byte.TryParse(textBox_PollingAddress.Text, out address)) p.PollingAddres = address;
            if (comboBox_CurrentMode.SelectedValue != null) p.CurrentEna = (byte)comboBox_CurrentMode.SelectedValue;
            main.deviceData.WriteDeviceVars_for_DeviceForm();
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
        /// Live values on the left with the periodic-reading switch and the read button; the
        /// parameter fields on the right with the write button.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.timer_Reading = new System.Windows.Forms.Timer(this.components);
            this.checkBox_ReadingDevice = new CheckBox();
            this.button_Read = new Button();
            this.button_Write = new Button();
            this.textBox_Current = new TextBox();
            this.textBox_Percent = new TextBox();
            this.textBox_Flow = new TextBox();
            this.textBox_Counter = new TextBox();
            this.textBox_Tag = new TextBox();
            this.textBox_Descriptor = new TextBox();
            this.dateTimePicker_Date = new DateTimePicker();
            this.textBox_Message = new TextBox();
            this.textBox_LongTag = new TextBox();
            this.comboBox_PVUnit = new ComboBox();
            this.textBox_Damping = new TextBox();
            this.comboBox_AlarmCode = new ComboBox();
            this.textBox_PollingAddress = new TextBox();
            this.comboBox_CurrentMode = new ComboBox();
            this.SuspendLayout();
            // 
            // timer_Reading
            // 
            this.timer_Reading.Interval = 3000;
            this.timer_Reading.Tick += new EventHandler(this.timer_Reading_Tick);
            // 
            // checkBox_ReadingDevice
            // 
            this.checkBox_ReadingDevice.AutoSize = true;
            this.checkBox_ReadingDevice.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.checkBox_ReadingDevice.Location = new Point(14, 14);
            this.checkBox_ReadingDevice.Name = "checkBox_ReadingDevice";
            this.checkBox_ReadingDevice.TabIndex = 0;
            this.checkBox_ReadingDevice.Text = "Периодический опрос";
            this.checkBox_ReadingDevice.CheckedChanged += new EventHandler(this.checkBox_ReadingDevice_CheckedChanged);
            // 
            // button_Read
            // 
            this.button_Read.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.button_Read.Location = new Point(14, 300);
            this.button_Read.Name = "button_Read";
            this.button_Read.Size = new Size(260, 32);
            this.button_Read.TabIndex = 5;
            this.button_Read.Text = "Прочитать";
            this.button_Read.UseVisualStyleBackColor = true;
            this.button_Read.Click += new EventHandler(this.button_Read_Click);
            // 
            // button_Write
            // 
            this.button_Write.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.button_Write.Location = new Point(470, 318);
            this.button_Write.Name = "button_Write";
            this.button_Write.Size = new Size(300, 32);
            this.button_Write.TabIndex = 16;
            this.button_Write.Text = "Записать";
            this.button_Write.UseVisualStyleBackColor = true;
            this.button_Write.Click += new EventHandler(this.button_Write_Click);
            // 
            // DeviceForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.ClientSize = new Size(797, 356);
            this.Controls.Add(this.checkBox_ReadingDevice);
            this.Controls.Add(this.button_Read);
            this.Controls.Add(this.button_Write);
            // Live values: a label and a read-only box a row.
            AddRow("Ток, мА", this.textBox_Current, 14, 60, 1);
            AddRow("Диапазон, %", this.textBox_Percent, 14, 120, 2);
            AddRow("Расход", this.textBox_Flow, 14, 180, 3);
            AddRow("Счетчик", this.textBox_Counter, 14, 240, 4);
            // Parameter fields: a label and its entry a row.
            this.dateTimePicker_Date.Format = DateTimePickerFormat.Short;
            this.comboBox_PVUnit.DisplayMember = "Text";
            this.comboBox_PVUnit.ValueMember = "Id";
            this.comboBox_AlarmCode.DisplayMember = "Text";
            this.comboBox_AlarmCode.ValueMember = "Id";
            this.comboBox_CurrentMode.DisplayMember = "Text";
            this.comboBox_CurrentMode.ValueMember = "Id";
            AddRow("Тег", this.textBox_Tag, 300, 8, 6);
            AddRow("Описание", this.textBox_Descriptor, 300, 39, 7);
            AddRow("Дата", this.dateTimePicker_Date, 300, 70, 8);
            AddRow("Сообщение", this.textBox_Message, 300, 101, 9);
            AddRow("Длинный тег", this.textBox_LongTag, 300, 132, 10);
            AddRow("Единицы расхода", this.comboBox_PVUnit, 300, 163, 11);
            AddRow("Демпфирование, с", this.textBox_Damping, 300, 194, 12);
            AddRow("Код аварии", this.comboBox_AlarmCode, 300, 225, 13);
            AddRow("Адрес прибора", this.textBox_PollingAddress, 300, 256, 14);
            AddRow("Токовый выход", this.comboBox_CurrentMode, 300, 287, 15);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "DeviceForm";
            this.Text = "DeviceForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Places a caption at (x, y) and its control beside it; the live-value boxes on the left
        /// sit under their caption and are read-only.
        /// </summary>
        private void AddRow(string caption, Control box, int x, int y, int tabIndex)
        {
            Label label = new Label();
            label.AutoSize = true;
            label.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            label.Location = new Point(x, y);
            label.Text = caption;
            box.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            box.TabIndex = tabIndex;
            if (x < 300)
            {
                box.Location = new Point(x, y + 24);
                box.Size = new Size(260, 25);
                ((TextBox)box).ReadOnly = true;
            }
            else
            {
                box.Location = new Point(470, y);
                box.Size = new Size(300, 25);
                if (box is ComboBox) ((ComboBox)box).DropDownStyle = ComboBoxStyle.DropDownList;
            }
            this.Controls.Add(label);
            this.Controls.Add(box);
        }

        private IContainer components = null;
        public System.Windows.Forms.Timer timer_Reading;
        public CheckBox checkBox_ReadingDevice;
        private Button button_Read;
        private Button button_Write;
        private TextBox textBox_Current;
        private TextBox textBox_Percent;
        private TextBox textBox_Flow;
        private TextBox textBox_Counter;
        private TextBox textBox_Tag;
        private TextBox textBox_Descriptor;
        private DateTimePicker dateTimePicker_Date;
        private TextBox textBox_Message;
        private TextBox textBox_LongTag;
        private ComboBox comboBox_PVUnit;
        private TextBox textBox_Damping;
        private ComboBox comboBox_AlarmCode;
        private TextBox textBox_PollingAddress;
        private ComboBox comboBox_CurrentMode;
    }
}
