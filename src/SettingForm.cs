/*
 * The settings and calibration screen. Registers: the device copy's register table in a grid whose
 * values can be edited and written. Calibration: the PV range written with the device parameters,
 * the range ends set from the present value, calibration points and internal programs. The
 * indication and relay pages are shown only for a device that has them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RotameterTools
{
    /// <summary>
    /// Shows deviceData.parameter_var in a grid whose row i mirrors register i, and sends range,
    /// register, calibration-point and program requests through deviceData.
    /// </summary>
    public class SettingForm : Form
    {
        MainForm main;
        /// <summary>
        /// Calibration points taken since the program started, in order.
        /// </summary>
        SortedSet<byte> dots = new SortedSet<byte>();

        public SettingForm(MainForm Main)
        {
            main = Main;
            InitializeComponent();
            textBox_UpperRange.KeyPress += new KeyPressEventHandler(ViewModel.textBoxFLOAT_KeyPress);
            textBox_LowerRange.KeyPress += new KeyPressEventHandler(ViewModel.textBoxFLOAT_KeyPress);
            textBox_Point.KeyPress += new KeyPressEventHandler(ViewModel.textBoxBYTE_KeyPress);
            textBox_Program.KeyPress += new KeyPressEventHandler(ViewModel.textBoxBYTE_KeyPress);
        }

        /// <summary>
        /// Refreshes the register grid and the range fields from the device copy.
        /// </summary>
        public void UpdateData()
        {
            _VARIABLE[] vars = main.deviceData.parameter_var;
            // Rows are rebuilt only when the register count changes; otherwise the rows stay and
            // only the value column is refreshed, which relies on the table keeping its order.
            if (dataGridView_Registers.Rows.Count != vars.Length)
            {
                dataGridView_Registers.Rows.Clear();
                // The register column shows the index as two hex digits: index 29 gives "0x1D".
                foreach (_VARIABLE v in vars) dataGridView_Registers.Rows.Add("0x" + v.Index.ToString("X2"), v.Type, v.Data);
            }
            // Overwrites every value cell, so an edit not yet written is lost on the next refresh.
            for (int i = 0; i < vars.Length; i++) dataGridView_Registers.Rows[i].Cells[2].Value = vars[i].Data;
            // Formatted in the current culture, the same culture that button_WriteRange_Click's
            // TryParse reads back.
            textBox_UpperRange.Text = main.deviceData.generic_device_params.PV_UpperRange.ToString();
            textBox_LowerRange.Text = main.deviceData.generic_device_params.PV_LowerRange.ToString();
        }

        /// <summary>
        /// Marks a calibration point as taken.
        /// </summary>
        public void UpdateDot(byte point)
        {
            // A SortedSet ignores a point taken twice and lists points ascending: taking 3, then
            // 1, then 3 shows "Снятые точки: 1, 3".
            dots.Add(point);
            label_Dots.Text = "Снятые точки: " + string.Join(", ", dots);
        }

        public void IndicationPage_Visible(bool visible)
        {
            PageVisible(tabPage_Indication, visible);
        }

        public void ReleyPage_Visible(bool visible)
        {
            PageVisible(tabPage_Relay, visible);
        }

        private void PageVisible(TabPage page, bool visible)
        {
            // The Contains checks make repeated calls harmless; a page added again goes to the end
            // of the tab strip.
            if (visible && !tabControl1.TabPages.Contains(page)) tabControl1.TabPages.Add(page);
            if (!visible && tabControl1.TabPages.Contains(page)) tabControl1.TabPages.Remove(page);
        }

        /// <summary>
        /// Takes the edited values into the register table, each in its register's type (an entry
        /// that does not convert keeps the value before), and writes the whole table.
        /// </summary>
        private void button_WriteRegisters_Click(object sender, EventArgs e)
        {
            // Commits the cell being edited, so a value still in its editor is seen below.
            dataGridView_Registers.EndEdit();
            _VARIABLE[] vars = main.deviceData.parameter_var;
            // Stops at the shorter of the table and the grid, so a grid not yet refreshed cannot
            // index past either.
            for (int i = 0; i < vars.Length && i < dataGridView_Registers.Rows.Count; i++)
            {
                try
                {
                    // Converts to the runtime type of the value already held. For a UInt16
                    // register, an entry of 70000 throws OverflowException and the catch keeps the
                    // old value; a null Data also lands in the catch.
                    vars[i].Data = Convert.ChangeType(dataGridView_Registers.Rows[i].Cells[2].Value, vars[i].Data.GetType());
                }
                catch (Exception) { }
            }
            // The queued write splits the table with DeviceForm's filters: uint16 registers for
            // one call, float or uint32 for the other. A register of any other type is in neither
            // list and is not written.
            main.deviceData.writeWorkerActions.Enqueue(delegate
            {
                main.deviceData.Write_DeviceVariable(DeviceForm.IntRegisters(vars), DeviceForm.FloatRegisters(vars));
            });
            main.deviceData.WriteData();
        }

        private void button_WriteRange_Click(object sender, EventArgs e)
        {
            float value;
            // Each bound is taken only when its text parses: "20" and "abc" set the upper bound to
            // 20 and keep the lower one.
            if (float.TryParse(textBox_UpperRange.Text, out value)) main.deviceData.generic_device_params.PV_UpperRange = value;
            if (float.TryParse(textBox_LowerRange.Text, out value)) main.deviceData.generic_device_params.PV_LowerRange = value;
            main.deviceData.WriteDeviceVars_for_CalibrationForm();
        }

        private void button_SetLowerRange_Click(object sender, EventArgs e)
        {
            main.deviceData.HART_Set_LowerRange();
        }

        private void button_SetUpperRange_Click(object sender, EventArgs e)
        {
            main.deviceData.HART_Set_UpperRange();
        }

        private void button_CalibrationDot_Click(object sender, EventArgs e)
        {
            byte point;
            // Runs internal program 91 with the point as its one data byte; text that is not a
            // number from 0 to 255 sends nothing.
            if (byte.TryParse(textBox_Point.Text, out point)) main.deviceData.RunInternalProgram(91, new byte[] { point });
        }

        private void button_RunProgram_Click(object sender, EventArgs e)
        {
            byte number;
            // The program runs with an empty data array; an entry that is not a byte does nothing.
            if (byte.TryParse(textBox_Program.Text, out number)) main.deviceData.RunInternalProgram(number, new byte[0]);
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
        /// A tab control filling the form: the register grid with its write button, and the
        /// calibration page. The indication and relay pages are made but added only when shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new TabControl();
            this.tabPage_Registers = new TabPage();
            this.tabPage_Calibration = new TabPage();
            this.tabPage_Indication = new TabPage();
            this.tabPage_Relay = new TabPage();
            this.dataGridView_Registers = new DataGridView();
            this.button_WriteRegisters = new Button();
            this.textBox_UpperRange = new TextBox();
            this.textBox_LowerRange = new TextBox();
            this.button_WriteRange = new Button();
            this.button_SetLowerRange = new Button();
            this.button_SetUpperRange = new Button();
            this.textBox_Point = new TextBox();
            this.button_CalibrationDot = new Button();
            this.label_Dots = new Label();
            this.textBox_Program = new TextBox();
            this.button_RunProgram = new Button();
            this.tabControl1.SuspendLayout();
            this.tabPage_Registers.SuspendLayout();
            this.tabPage_Calibration.SuspendLayout();
            ((ISupportInitialize)(this.dataGridView_Registers)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage_Registers);
            this.tabControl1.Controls.Add(this.tabPage_Calibration);
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(797, 356);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPage_Registers
            // 
            this.tabPage_Registers.Controls.Add(this.dataGridView_Registers);
            this.tabPage_Registers.Controls.Add(this.button_WriteRegisters);
            this.tabPage_Registers.Name = "tabPage_Registers";
            this.tabPage_Registers.Text = "Регистры";
            this.tabPage_Registers.UseVisualStyleBackColor = true;
            // 
            // dataGridView_Registers
            // 
            this.dataGridView_Registers.AllowUserToAddRows = false;
            this.dataGridView_Registers.AllowUserToDeleteRows = false;
            this.dataGridView_Registers.ColumnCount = 3;
            this.dataGridView_Registers.Columns[0].HeaderText = "Регистр";
            this.dataGridView_Registers.Columns[0].ReadOnly = true;
            this.dataGridView_Registers.Columns[1].HeaderText = "Тип";
            this.dataGridView_Registers.Columns[1].ReadOnly = true;
            this.dataGridView_Registers.Columns[2].HeaderText = "Значение";
            this.dataGridView_Registers.Columns[2].Width = 200;
            this.dataGridView_Registers.Dock = DockStyle.Fill;
            this.dataGridView_Registers.Name = "dataGridView_Registers";
            this.dataGridView_Registers.RowHeadersVisible = false;
            this.dataGridView_Registers.TabIndex = 0;
            // 
            // button_WriteRegisters
            // 
            this.button_WriteRegisters.Dock = DockStyle.Bottom;
            this.button_WriteRegisters.Name = "button_WriteRegisters";
            this.button_WriteRegisters.Size = new Size(789, 32);
            this.button_WriteRegisters.TabIndex = 1;
            this.button_WriteRegisters.Text = "Записать регистры";
            this.button_WriteRegisters.UseVisualStyleBackColor = true;
            this.button_WriteRegisters.Click += new EventHandler(this.button_WriteRegisters_Click);
            // 
            // tabPage_Calibration
            // 
            this.tabPage_Calibration.Controls.Add(NewLabel("Верхний предел", 14, 18));
            this.tabPage_Calibration.Controls.Add(this.textBox_UpperRange);
            this.tabPage_Calibration.Controls.Add(NewLabel("Нижний предел", 14, 52));
            this.tabPage_Calibration.Controls.Add(this.textBox_LowerRange);
            this.tabPage_Calibration.Controls.Add(this.button_WriteRange);
            this.tabPage_Calibration.Controls.Add(this.button_SetLowerRange);
            this.tabPage_Calibration.Controls.Add(this.button_SetUpperRange);
            this.tabPage_Calibration.Controls.Add(NewLabel("Точка калибровки", 14, 200));
            this.tabPage_Calibration.Controls.Add(this.textBox_Point);
            this.tabPage_Calibration.Controls.Add(this.button_CalibrationDot);
            this.tabPage_Calibration.Controls.Add(this.label_Dots);
            this.tabPage_Calibration.Controls.Add(NewLabel("Внутренняя программа", 14, 270));
            this.tabPage_Calibration.Controls.Add(this.textBox_Program);
            this.tabPage_Calibration.Controls.Add(this.button_RunProgram);
            this.tabPage_Calibration.Name = "tabPage_Calibration";
            this.tabPage_Calibration.Text = "Калибровка";
            this.tabPage_Calibration.UseVisualStyleBackColor = true;
            this.textBox_UpperRange.Location = new Point(200, 15);
            this.textBox_UpperRange.Size = new Size(120, 25);
            this.textBox_UpperRange.TabIndex = 0;
            this.textBox_LowerRange.Location = new Point(200, 49);
            this.textBox_LowerRange.Size = new Size(120, 25);
            this.textBox_LowerRange.TabIndex = 1;
            this.button_WriteRange.Location = new Point(340, 15);
            this.button_WriteRange.Size = new Size(200, 59);
            this.button_WriteRange.TabIndex = 2;
            this.button_WriteRange.Text = "Записать диапазон";
            this.button_WriteRange.Click += new EventHandler(this.button_WriteRange_Click);
            this.button_SetLowerRange.Location = new Point(14, 100);
            this.button_SetLowerRange.Size = new Size(306, 32);
            this.button_SetLowerRange.TabIndex = 3;
            this.button_SetLowerRange.Text = "Нижний предел = текущее значение";
            this.button_SetLowerRange.Click += new EventHandler(this.button_SetLowerRange_Click);
            this.button_SetUpperRange.Location = new Point(14, 138);
            this.button_SetUpperRange.Size = new Size(306, 32);
            this.button_SetUpperRange.TabIndex = 4;
            this.button_SetUpperRange.Text = "Верхний предел = текущее значение";
            this.button_SetUpperRange.Click += new EventHandler(this.button_SetUpperRange_Click);
            this.textBox_Point.Location = new Point(200, 197);
            this.textBox_Point.Size = new Size(120, 25);
            this.textBox_Point.TabIndex = 5;
            this.textBox_Point.Text = "1";
            this.button_CalibrationDot.Location = new Point(340, 195);
            this.button_CalibrationDot.Size = new Size(200, 30);
            this.button_CalibrationDot.TabIndex = 6;
            this.button_CalibrationDot.Text = "Снять точку";
            this.button_CalibrationDot.Click += new EventHandler(this.button_CalibrationDot_Click);
            this.label_Dots.AutoSize = true;
            this.label_Dots.Location = new Point(14, 232);
            this.label_Dots.Text = "Снятые точки: нет";
            this.textBox_Program.Location = new Point(200, 267);
            this.textBox_Program.Size = new Size(120, 25);
            this.textBox_Program.TabIndex = 7;
            this.button_RunProgram.Location = new Point(340, 265);
            this.button_RunProgram.Size = new Size(200, 30);
            this.button_RunProgram.TabIndex = 8;
            this.button_RunProgram.Text = "Выполнить";
            this.button_RunProgram.Click += new EventHandler(this.button_RunProgram_Click);
            // 
            // tabPage_Indication
            // 
            this.tabPage_Indication.Name = "tabPage_Indication";
            this.tabPage_Indication.Text = "Индикация";
            this.tabPage_Indication.UseVisualStyleBackColor = true;
            // 
            // tabPage_Relay
            // 
            this.tabPage_Relay.Name = "tabPage_Relay";
            this.tabPage_Relay.Text = "Реле";
            this.tabPage_Relay.UseVisualStyleBackColor = true;
            // 
            // SettingForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(797, 356);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "SettingForm";
            this.Text = "SettingForm";
            this.tabControl1.ResumeLayout(false);
            this.tabPage_Registers.ResumeLayout(false);
            this.tabPage_Calibration.ResumeLayout(false);
            this.tabPage_Calibration.PerformLayout();
            ((ISupportInitialize)(this.dataGridView_Registers)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// No font is set, so the label takes its parent's, which is the tab control's Segoe UI
        /// 9.75.
        /// </summary>
        private static Label NewLabel(string text, int x, int y)
        {
            Label label = new Label();
            label.AutoSize = true;
            label.Location = new Point(x, y);
            label.Text = text;
            return label;
        }

        private IContainer components = null;
        private TabControl tabControl1;
        private TabPage tabPage_Registers;
        private TabPage tabPage_Calibration;
        /// <summary>
        /// The indication and relay pages stay referenced here while out of the tab control, so
        /// PageVisible can add the same objects back.
        /// </summary>
        private TabPage tabPage_Indication;
        private TabPage tabPage_Relay;
        private DataGridView dataGridView_Registers;
        private Button button_WriteRegisters;
        private TextBox textBox_UpperRange;
        private TextBox textBox_LowerRange;
        private Button button_WriteRange;
        private Button button_SetLowerRange;
        private Button button_SetUpperRange;
        private TextBox textBox_Point;
        private Button button_CalibrationDot;
        private Label label_Dots;
        private TextBox textBox_Program;
        private Button button_RunProgram;
    }
}
