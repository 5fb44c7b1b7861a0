/*
 * Runs the connection screen: the user picks a port and HART parameters, and a switch image opens
 * or closes the port held by the main form's device data and starts a device search. All device
 * state lives in the MainForm passed to the constructor. This form writes HART settings into it,
 * calls OpenPort, ClosePort and Search_Device, and tells the main form to update its status
 * picture and lock or unlock its menu. When called, PrintInfoAboutDevice reads the identity fields
 * and a packed version word back from that shared data, and shows or hides the indicator and relay
 * pages of the settings form. The polling period entered here is kept as UpdateTimeOut in
 * milliseconds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;

using RotameterTools.Properties;

namespace RotameterTools
{
    public class ConnectForm : Form
    {
        /// <summary>
        /// Owner form whose deviceData, setting_form and menu methods this screen drives; set once
        /// in the constructor.
        /// </summary>
        MainForm main;
        /// <summary>
        /// Polling period in milliseconds; the Load handler rereads it from the text box, and after
        /// that only textBox_ResendTime_Leave changes it.
        /// </summary>
        public int UpdateTimeOut;

        public ConnectForm(MainForm Main)
        {
            main = Main;
            InitializeComponent();
            UpdateTimeOut =3000;
        }

        //Эвенты на формы 
        private void ResearchPort()
        {
            // The list is cleared first so repeated refreshes don't duplicate names; sorting is by
            // string, so "COM10" lands before "COM2".
            comboBox_Ports.Items.Clear();
            foreach (string s in SerialPort.GetPortNames())
                comboBox_Ports.Items.Add(s);
                comboBox_Ports.Sorted = true;
            
            if (comboBox_Ports.Items.Count > 0)
            {
                // Preselects the first sorted name; with no ports found the list is left without
                // items.
                comboBox_Ports.Text = comboBox_Ports.Items[0].ToString();
            }

        }

        public void PrintInfoAboutDevice()
        {
            textBox_Manufacturer.Text = main.deviceData.generic_device_params.ManufacturerCode.ToString("X");
            textBox_TypeDevice.Text = main.deviceData.generic_device_params.DeviceType.ToString("X");
            textBox_AssemblyNumber.Text = main.deviceData.generic_device_params.AssemblyNumber.ToString();
            textBox_SerialNumber.Text = main.deviceData.generic_device_params.SerialNumber.ToString();
            // The version word packs fields: bits 0–3, 4–7 and 8–11 give the software version,
            // 12–15 the hardware version, bit 28 the indicator and bit 29 the relay. For example,
            // 0x10002345 shows "3.4.5", hardware 2, indicator present and no relay.
            int vers = main.deviceData.GetParameterVar_int(_Rot_Var.vers_device);
            textBox_SoftwareVers.Text = String.Format("{0}.",(vers >> 8) & 0x0F) + 
                                            String.Format("{0}.", (vers >> 4) & 0x0F) +
                                            String.Format("{0}", (vers) & 0x0F);
            textBox_HardwareVers.Text = String.Format("{0}", (vers >> 12) & 0x0F);
            if ((vers & (1<<28)) != 0)
            {
                textBox_VersIndicator.Text = "Есть";
                // Besides the text, this flag decides whether the main settings form shows its
                // indication page.
                main.setting_form.IndicationPage_Visible(true);
            }
            else 
            {
                textBox_VersIndicator.Text = "Нет";
                main.setting_form.IndicationPage_Visible(false);
            }

            if ((vers & (1<<29)) != 0)
            {
                textBox_VersRele.Text = "Есть";
                main.setting_form.ReleyPage_Visible(true);   
            }
            else 
            {
                textBox_VersRele.Text = "Нет";
                main.setting_form.ReleyPage_Visible(false);   
            }
                
        }
        /// <summary>
        /// Empties the six identity and version boxes.
        /// </summary>
        public void ClearInfoAboutDevice()
        {
            textBox_Manufacturer.Text = null;
            textBox_TypeDevice.Text = null;
            textBox_AssemblyNumber.Text = null;
            textBox_SerialNumber.Text = null;
            textBox_SoftwareVers.Text = null;
            textBox_HardwareVers.Text = null;
        }

        private void ConnectForm_Load(object sender, EventArgs e)
        {
            ResearchPort();
            if (comboBox_Ports.Items.Count > 0)
                comboBox_Ports.SelectedIndex = 0;
            // The interface list holds only "HART", so index 0 is the sole choice; baud index 3 is
            // "1200".
            comboBox2.SelectedIndex = 0;
            comboBox_BaudRate.SelectedIndex = 3;
            // The default text "3" gives 3000 ms, and Math.Abs turns a negative entry positive.
            UpdateTimeOut = Math.Abs(int.Parse(textBox_ResendTime.Text)) * 1000;

            // Attaches the ViewModel key filters: the byte filter for the address and preamble
            // boxes, and the float filter for the period box.
            textBox_adrHART.KeyDown += new KeyEventHandler(ViewModel.textBox_KeyDown);
            textBox_adrHART.KeyPress += new KeyPressEventHandler(ViewModel.textBoxBYTE_KeyPress);
            textBox_Preambule.KeyDown += new KeyEventHandler(ViewModel.textBox_KeyDown);
            textBox_Preambule.KeyPress += new KeyPressEventHandler(ViewModel.textBoxBYTE_KeyPress);
            textBox_ResendTime.KeyDown += new KeyEventHandler(ViewModel.textBox_KeyDown);
            textBox_ResendTime.KeyPress += new KeyPressEventHandler(ViewModel.textBoxFLOAT_KeyPress);
        }

        private void label3_Click(object sender, EventArgs e)
        {

        }

        private void label6_Click(object sender, EventArgs e)
        {

        }






        private void comboBox_Ports_DropDown(object sender, System.EventArgs e)
        {
            ResearchPort();
        }

        /// <summary>
        /// Toggle handler for a button the designer keeps hidden. It sets the preamble count, but
        /// unlike the switch image it sets no address and starts no search.
        /// </summary>
        private void button_SearchDevice_Click(object sender, EventArgs e)
        {
            main.deviceData.hart.HartSettings.PreambuleCnt = int.Parse(textBox_Preambule.Text);

            if (main.deviceData.hart.IsOpen)
            {
                main.deviceData.ClosePort();
                button_SearchDevice.Text = "Установить связь";
                main.PictureConnectStatus(false);
                main.LockMenu();
            }
            else
            {
                if (main.deviceData.OpenPort(comboBox_Ports.Text))
                 {
                     button_SearchDevice.Text = "Разорвать связь";
                     main.PictureConnectStatus(true);
                     main.UnLockMenu();
                 }
            }


        }

        private void textBox_ResendTime_TextChanged(object sender, EventArgs e)
        {
        }

        private void ConnectForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void textBox_ResendTime_Leave(object sender, EventArgs e)
        {
            // Empty text, or text that isn't a float, restores the last accepted value, shown as
            // whole seconds by integer division (1500 ms shows "1").
            if (textBox_ResendTime.Text != "")
            {
                float resendTime;
                if (!float.TryParse(textBox_ResendTime.Text, out resendTime))
                    {
                        textBox_ResendTime.Text = (UpdateTimeOut/1000).ToString();
                    }
                else
                {
                    // Seconds are converted to milliseconds and rounded, so "2.5" gives 2500;
                    // values beyond the int range become int.MaxValue. As on Load, a negative
                    // entry counts as positive.
                    double res = Math.Abs(Math.Round(resendTime * 1000));
                    if(res > int.MaxValue)
                    {
                        UpdateTimeOut = int.MaxValue;
                        textBox_ResendTime.Text = (UpdateTimeOut / 1000).ToString();
                    }
                    else if (res < int.MinValue)
                    {
                        UpdateTimeOut = int.MaxValue;
                        textBox_ResendTime.Text = (UpdateTimeOut / 1000).ToString();
                    }
                    else
                    {
                        // A period that rounds to 0 ms, such as "0.0001", is refused and the old
                        // value is shown again.
                        if (res == 0)
                            textBox_ResendTime.Text = (UpdateTimeOut / 1000).ToString();
                        else UpdateTimeOut = (int)res;
                    }
                }
            }
            else textBox_ResendTime.Text = (UpdateTimeOut / 1000).ToString();
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            // Clicks are ignored while the device background worker runs, so settings and port
            // state are left alone during its work.
            if (main.deviceData.device_background_worker.IsBusy)
            {
            }
            else
            {
                byte textPreambCnn;
                // Preamble count and short address must parse as bytes (0–255); an entry that
                // doesn't is replaced with the value already in HartSettings.
                if (!byte.TryParse(textBox_Preambule.Text, out textPreambCnn))
                {
                    textBox_Preambule.Text = main.deviceData.hart.HartSettings.PreambuleCnt.ToString();
                }
                else
                {
                    main.deviceData.hart.HartSettings.PreambuleCnt = textPreambCnn;
                }
                byte textHartAddr;
                if (!byte.TryParse(textBox_adrHART.Text, out textHartAddr))
                {
                    textBox_adrHART.Text = main.deviceData.hart.HartSettings.ShortAddres.ToString();
                }
                else
                {
                    main.deviceData.hart.HartSettings.ShortAddres = textHartAddr;
                }


                // Settings are stored before the port toggles, so the next open and search use
                // them.
                if (main.deviceData.hart.IsOpen)
                {
                    main.deviceData.ClosePort();
                    pictureBox1.Image = Resources.switch_off;
                    main.PictureConnectStatus(false);
                    main.LockMenu();
                }
                else
                {
                    // If OpenPort fails, the image stays switch_off and no search starts. On
                    // success, the image is set through main.connect_form and Search_Device begins
                    // the search.
                    if (main.deviceData.OpenPort(comboBox_Ports.Text))
                    {
                        main.connect_form.pictureBox1.Image = Resources.switch_on;
                        main.deviceData.Search_Device();
                    }
                }
            }

            

        }

        /// <summary>
        /// Disposes the designer container, which owns toolTip1, before the base form cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a borderless form with two areas. A left-docked panel holds the port, interface,
        /// baud, address, preamble and period inputs plus the switch image, and read-only identity
        /// boxes sit on the right.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.comboBox_Ports = new ComboBox();
            this.label1 = new Label();
            this.comboBox2 = new ComboBox();
            this.label2 = new Label();
            this.label3 = new Label();
            this.panel1 = new Panel();
            this.textBox_adrHART = new TextBox();
            this.label12 = new Label();
            this.comboBox_BaudRate = new ComboBox();
            this.label11 = new Label();
            this.textBox_Preambule = new TextBox();
            this.label4 = new Label();
            this.textBox_ResendTime = new TextBox();
            this.button_SearchDevice = new Button();
            this.textBox_Manufacturer = new TextBox();
            this.textBox_TypeDevice = new TextBox();
            this.label_DeviceName = new Label();
            this.label5 = new Label();
            this.label6 = new Label();
            this.label7 = new Label();
            this.textBox_AssemblyNumber = new TextBox();
            this.label8 = new Label();
            this.textBox_SerialNumber = new TextBox();
            this.label9 = new Label();
            this.textBox_SoftwareVers = new TextBox();
            this.label10 = new Label();
            this.textBox_HardwareVers = new TextBox();
            this.label_PO = new Label();
            this.label_versPO = new Label();
            this.label13 = new Label();
            this.textBox_VersRele = new TextBox();
            this.label14 = new Label();
            this.textBox_VersIndicator = new TextBox();
            this.toolTip1 = new ToolTip(this.components);
            this.pictureBox1 = new PictureBox();
            this.panel1.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // comboBox_Ports
            // 
            this.comboBox_Ports.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox_Ports.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.comboBox_Ports.FormattingEnabled = true;
            this.comboBox_Ports.Location = new Point(164, 68);
            this.comboBox_Ports.Name = "comboBox_Ports";
            this.comboBox_Ports.RightToLeft = RightToLeft.No;
            this.comboBox_Ports.Size = new Size(99, 25);
            this.comboBox_Ports.TabIndex = 0;
            this.comboBox_Ports.DropDown += new EventHandler(this.comboBox_Ports_DropDown);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label1.Location = new Point(11, 72);
            this.label1.Name = "label1";
            this.label1.Size = new Size(84, 21);
            this.label1.TabIndex = 1;
            this.label1.Text = "COM порт";
            // 
            // comboBox2
            // 
            this.comboBox2.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox2.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.comboBox2.FormattingEnabled = true;
            this.comboBox2.Items.AddRange(new object[] {
            "HART"});
            this.comboBox2.Location = new Point(164, 99);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new Size(99, 25);
            this.comboBox2.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label2.Location = new Point(11, 103);
            this.label2.Name = "label2";
            this.label2.Size = new Size(90, 21);
            this.label2.TabIndex = 3;
            this.label2.Text = "Интерфейс";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label3.Location = new Point(11, 231);
            this.label3.Name = "label3";
            this.label3.Size = new Size(134, 21);
            this.label3.TabIndex = 5;
            this.label3.Text = "Период опроса, с";
            this.label3.Click += new EventHandler(this.label3_Click);
            // 
            // panel1
            // 
            this.panel1.BorderStyle = BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.textBox_adrHART);
            this.panel1.Controls.Add(this.label12);
            this.panel1.Controls.Add(this.comboBox_BaudRate);
            this.panel1.Controls.Add(this.label11);
            this.panel1.Controls.Add(this.textBox_Preambule);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.textBox_ResendTime);
            this.panel1.Controls.Add(this.button_SearchDevice);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.comboBox_Ports);
            this.panel1.Controls.Add(this.comboBox2);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Dock = DockStyle.Left;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(293, 356);
            this.panel1.TabIndex = 6;
            // 
            // textBox_adrHART
            // 
            this.textBox_adrHART.BorderStyle = BorderStyle.FixedSingle;
            this.textBox_adrHART.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.textBox_adrHART.Location = new Point(164, 161);
            this.textBox_adrHART.Name = "textBox_adrHART";
            this.textBox_adrHART.Size = new Size(99, 25);
            this.textBox_adrHART.TabIndex = 13;
            this.textBox_adrHART.Text = "0";
            this.textBox_adrHART.TextAlign = HorizontalAlignment.Center;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label12.Location = new Point(11, 165);
            this.label12.Name = "label12";
            this.label12.Size = new Size(119, 21);
            this.label12.TabIndex = 12;
            this.label12.Text = "Адрес прибора";
            // 
            // comboBox_BaudRate
            // 
            this.comboBox_BaudRate.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox_BaudRate.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.comboBox_BaudRate.FormattingEnabled = true;
            this.comboBox_BaudRate.Items.AddRange(new object[] {
            "110",
            "300",
            "600",
            "1200",
            "2400",
            "4800",
            "9600",
            "14400",
            "19200",
            "38400",
            "56000",
            "57600",
            "115200",
            "128000",
            "230400",
            "256000",
            "460800",
            "921600"});
            this.comboBox_BaudRate.Location = new Point(164, 130);
            this.comboBox_BaudRate.Name = "comboBox_BaudRate";
            this.comboBox_BaudRate.Size = new Size(99, 25);
            this.comboBox_BaudRate.TabIndex = 11;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label11.Location = new Point(11, 134);
            this.label11.Name = "label11";
            this.label11.Size = new Size(77, 21);
            this.label11.TabIndex = 10;
            this.label11.Text = "Скорость";
            // 
            // textBox_Preambule
            // 
            this.textBox_Preambule.BorderStyle = BorderStyle.FixedSingle;
            this.textBox_Preambule.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.textBox_Preambule.Location = new Point(164, 193);
            this.textBox_Preambule.Name = "textBox_Preambule";
            this.textBox_Preambule.Size = new Size(99, 25);
            this.textBox_Preambule.TabIndex = 9;
            this.textBox_Preambule.Text = "5";
            this.textBox_Preambule.TextAlign = HorizontalAlignment.Center;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label4.Location = new Point(11, 197);
            this.label4.Name = "label4";
            this.label4.Size = new Size(133, 21);
            this.label4.TabIndex = 8;
            this.label4.Text = "Кол-во преамбул";
            // 
            // textBox_ResendTime
            // 
            this.textBox_ResendTime.BorderStyle = BorderStyle.FixedSingle;
            this.textBox_ResendTime.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.textBox_ResendTime.Location = new Point(164, 227);
            this.textBox_ResendTime.Name = "textBox_ResendTime";
            this.textBox_ResendTime.Size = new Size(99, 25);
            this.textBox_ResendTime.TabIndex = 7;
            this.textBox_ResendTime.Text = "3";
            this.textBox_ResendTime.TextAlign = HorizontalAlignment.Center;
            this.textBox_ResendTime.TextChanged += new EventHandler(this.textBox_ResendTime_TextChanged);
            this.textBox_ResendTime.Leave += new EventHandler(this.textBox_ResendTime_Leave);
            // 
            // button_SearchDevice
            // 
            this.button_SearchDevice.BackColor = SystemColors.GradientInactiveCaption;
            this.button_SearchDevice.BackgroundImageLayout = ImageLayout.Zoom;
            this.button_SearchDevice.FlatAppearance.BorderColor = Color.Black;
            this.button_SearchDevice.FlatAppearance.MouseDownBackColor = SystemColors.GradientActiveCaption;
            this.button_SearchDevice.FlatAppearance.MouseOverBackColor = SystemColors.GradientActiveCaption;
            this.button_SearchDevice.FlatStyle = FlatStyle.Flat;
            this.button_SearchDevice.Location = new Point(71, 15);
            this.button_SearchDevice.Name = "button_SearchDevice";
            this.button_SearchDevice.Size = new Size(170, 37);
            this.button_SearchDevice.TabIndex = 6;
            this.button_SearchDevice.Text = "Установить связь\r\n";
            this.button_SearchDevice.UseVisualStyleBackColor = false;
            this.button_SearchDevice.Visible = false;
            this.button_SearchDevice.Click += new EventHandler(this.button_SearchDevice_Click);
            // 
            // textBox_Manufacturer
            // 
            this.textBox_Manufacturer.BackColor = SystemColors.Window;
            this.textBox_Manufacturer.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.textBox_Manufacturer.Location = new Point(562, 65);
            this.textBox_Manufacturer.Name = "textBox_Manufacturer";
            this.textBox_Manufacturer.ReadOnly = true;
            this.textBox_Manufacturer.Size = new Size(125, 25);
            this.textBox_Manufacturer.TabIndex = 7;
            this.textBox_Manufacturer.TextAlign = HorizontalAlignment.Center;
            // 
            // textBox_TypeDevice
            // 
            this.textBox_TypeDevice.BackColor = SystemColors.Window;
            this.textBox_TypeDevice.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.textBox_TypeDevice.Location = new Point(562, 102);
            this.textBox_TypeDevice.Name = "textBox_TypeDevice";
            this.textBox_TypeDevice.ReadOnly = true;
            this.textBox_TypeDevice.Size = new Size(125, 25);
            this.textBox_TypeDevice.TabIndex = 8;
            this.textBox_TypeDevice.TextAlign = HorizontalAlignment.Center;
            // 
            // label_DeviceName
            // 
            this.label_DeviceName.AutoSize = true;
            this.label_DeviceName.Font = new Font("Segoe UI", 15.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label_DeviceName.Location = new Point(481, 9);
            this.label_DeviceName.Name = "label_DeviceName";
            this.label_DeviceName.Size = new Size(101, 30);
            this.label_DeviceName.TabIndex = 9;
            this.label_DeviceName.Text = "ТЭК-РЭМ";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label5.Location = new Point(354, 65);
            this.label5.Name = "label5";
            this.label5.Size = new Size(121, 21);
            this.label5.TabIndex = 10;
            this.label5.Text = "Производитель";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label6.Location = new Point(354, 102);
            this.label6.Name = "label6";
            this.label6.Size = new Size(119, 21);
            this.label6.TabIndex = 11;
            this.label6.Text = "Тип устройства";
            this.label6.Click += new EventHandler(this.label6_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label7.Location = new Point(356, 137);
            this.label7.Name = "label7";
            this.label7.Size = new Size(144, 21);
            this.label7.TabIndex = 13;
            this.label7.Text = "Сборочный номер";
            // 
            // textBox_AssemblyNumber
            // 
            this.textBox_AssemblyNumber.BackColor = SystemColors.Window;
            this.textBox_AssemblyNumber.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.textBox_AssemblyNumber.Location = new Point(562, 137);
            this.textBox_AssemblyNumber.Name = "textBox_AssemblyNumber";
            this.textBox_AssemblyNumber.ReadOnly = true;
            this.textBox_AssemblyNumber.Size = new Size(125, 25);
            this.textBox_AssemblyNumber.TabIndex = 12;
            this.textBox_AssemblyNumber.TextAlign = HorizontalAlignment.Center;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label8.Location = new Point(357, 171);
            this.label8.Name = "label8";
            this.label8.Size = new Size(134, 21);
            this.label8.TabIndex = 15;
            this.label8.Text = "Серийный номер";
            // 
            // textBox_SerialNumber
            // 
            this.textBox_SerialNumber.BackColor = SystemColors.Window;
            this.textBox_SerialNumber.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.textBox_SerialNumber.Location = new Point(562, 171);
            this.textBox_SerialNumber.Name = "textBox_SerialNumber";
            this.textBox_SerialNumber.ReadOnly = true;
            this.textBox_SerialNumber.Size = new Size(125, 25);
            this.textBox_SerialNumber.TabIndex = 14;
            this.textBox_SerialNumber.TextAlign = HorizontalAlignment.Center;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label9.Location = new Point(357, 206);
            this.label9.Name = "label9";
            this.label9.Size = new Size(87, 21);
            this.label9.TabIndex = 17;
            this.label9.Text = "Версия ПО";
            // 
            // textBox_SoftwareVers
            // 
            this.textBox_SoftwareVers.BackColor = SystemColors.Window;
            this.textBox_SoftwareVers.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.textBox_SoftwareVers.Location = new Point(562, 206);
            this.textBox_SoftwareVers.Name = "textBox_SoftwareVers";
            this.textBox_SoftwareVers.ReadOnly = true;
            this.textBox_SoftwareVers.Size = new Size(125, 25);
            this.textBox_SoftwareVers.TabIndex = 16;
            this.textBox_SoftwareVers.TextAlign = HorizontalAlignment.Center;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label10.Location = new Point(356, 241);
            this.label10.Name = "label10";
            this.label10.Size = new Size(143, 21);
            this.label10.TabIndex = 19;
            this.label10.Text = "Версия устройства";
            // 
            // textBox_HardwareVers
            // 
            this.textBox_HardwareVers.BackColor = SystemColors.Window;
            this.textBox_HardwareVers.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.textBox_HardwareVers.Location = new Point(562, 241);
            this.textBox_HardwareVers.Name = "textBox_HardwareVers";
            this.textBox_HardwareVers.ReadOnly = true;
            this.textBox_HardwareVers.Size = new Size(125, 25);
            this.textBox_HardwareVers.TabIndex = 18;
            this.textBox_HardwareVers.TextAlign = HorizontalAlignment.Center;
            // 
            // label_PO
            // 
            this.label_PO.AutoSize = true;
            this.label_PO.Font = new Font("Segoe UI", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label_PO.Location = new Point(318, 16);
            this.label_PO.Name = "label_PO";
            this.label_PO.Size = new Size(126, 20);
            this.label_PO.TabIndex = 20;
            this.label_PO.Text = "ROTA_REM :  1.0.1";
            this.label_PO.Visible = false;
            // 
            // label_versPO
            // 
            this.label_versPO.AutoSize = true;
            this.label_versPO.Font = new Font("Segoe UI", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label_versPO.Location = new Point(614, 17);
            this.label_versPO.Name = "label_versPO";
            this.label_versPO.Size = new Size(73, 20);
            this.label_versPO.TabIndex = 21;
            this.label_versPO.Text = "Vers. 1.0.1";
            this.label_versPO.Visible = false;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label13.Location = new Point(357, 309);
            this.label13.Name = "label13";
            this.label13.Size = new Size(109, 21);
            this.label13.TabIndex = 25;
            this.label13.Text = "Наличие реле";
            // 
            // textBox_VersRele
            // 
            this.textBox_VersRele.BackColor = SystemColors.Window;
            this.textBox_VersRele.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.textBox_VersRele.Location = new Point(562, 309);
            this.textBox_VersRele.Name = "textBox_VersRele";
            this.textBox_VersRele.ReadOnly = true;
            this.textBox_VersRele.Size = new Size(125, 25);
            this.textBox_VersRele.TabIndex = 24;
            this.textBox_VersRele.TextAlign = HorizontalAlignment.Center;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label14.Location = new Point(357, 274);
            this.label14.Name = "label14";
            this.label14.Size = new Size(161, 21);
            this.label14.TabIndex = 23;
            this.label14.Text = "Наличие индикатора";
            // 
            // textBox_VersIndicator
            // 
            this.textBox_VersIndicator.BackColor = SystemColors.Window;
            this.textBox_VersIndicator.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.textBox_VersIndicator.Location = new Point(562, 274);
            this.textBox_VersIndicator.Name = "textBox_VersIndicator";
            this.textBox_VersIndicator.ReadOnly = true;
            this.textBox_VersIndicator.Size = new Size(125, 25);
            this.textBox_VersIndicator.TabIndex = 22;
            this.textBox_VersIndicator.TextAlign = HorizontalAlignment.Center;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImageLayout = ImageLayout.Zoom;
            this.pictureBox1.Image = Resources.switch_off;
            this.pictureBox1.Location = new Point(103, 261);
            this.pictureBox1.Margin = new Padding(0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(68, 56);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 14;
            this.pictureBox1.TabStop = false;
            this.toolTip1.SetToolTip(this.pictureBox1, "Установить/разорвать связь с прибором");
            this.pictureBox1.Click += new EventHandler(this.pictureBox1_Click);
            // 
            // ConnectForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.ClientSize = new Size(797, 356);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.textBox_VersRele);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.textBox_VersIndicator);
            this.Controls.Add(this.label_versPO);
            this.Controls.Add(this.label_PO);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.textBox_HardwareVers);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.textBox_SoftwareVers);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.textBox_SerialNumber);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.textBox_AssemblyNumber);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label_DeviceName);
            this.Controls.Add(this.textBox_TypeDevice);
            this.Controls.Add(this.textBox_Manufacturer);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "ConnectForm";
            this.Text = "ConnectForm";
            this.FormClosing += new FormClosingEventHandler(this.ConnectForm_FormClosing);
            this.Load += new EventHandler(this.ConnectForm_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private IContainer components = null;
        private ComboBox comboBox_Ports;
        private Label label1;
        private ComboBox comboBox2;
        private Label label2;
        private Label label3;
        private Panel panel1;
        private TextBox textBox_Manufacturer;
        private TextBox textBox_TypeDevice;
        private Label label_DeviceName;
        private Label label5;
        private Label label6;
        private Label label7;
        private TextBox textBox_AssemblyNumber;
        private Label label8;
        private TextBox textBox_SerialNumber;
        private Label label9;
        private TextBox textBox_SoftwareVers;
        private Label label10;
        private TextBox textBox_HardwareVers;
        private TextBox textBox_ResendTime;
        private TextBox textBox_Preambule;
        private Label label4;
        private Label label_PO;
        private Label label_versPO;
        public ComboBox comboBox_BaudRate;
        private Label label11;
        private TextBox textBox_adrHART;
        private Label label12;
        /// <summary>
        /// Public members; pictureBox1_Click reaches the switch image through main.connect_form.
        /// </summary>
        public Button button_SearchDevice;
        public PictureBox pictureBox1;
        private Label label13;
        private TextBox textBox_VersRele;
        private Label label14;
        private TextBox textBox_VersIndicator;
        private ToolTip toolTip1;
    }
}
