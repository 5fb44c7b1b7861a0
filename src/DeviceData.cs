/*
 * Drives all dialogue with one HART-connected rotameter and keeps the client-side copy of its
 * identity, loop settings and internal registers. Every device operation follows the same path: a
 * public start method resets the progress bar, swaps in a fresh BackgroundWorker, and wires a
 * DoWork routine plus one of the completion handlers. The DoWork routine sends commands through
 * main.cmd_hart and fills generic_device_params and parameter_var. The completion handler then
 * refreshes the UI, restarts periodic polling and runs afterWorkerAction once. The remaining
 * helpers translate between HART unit codes, combo-box positions and display values for flow and
 * volume.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;

using RotameterTools.Properties;

namespace RotameterTools
{
    public class DeviceData
    {
        /// <summary>
        /// Owning form; every UI update and every HART command wrapper (main.cmd_hart) is reached
        /// through it.
        /// </summary>
        MainForm main;
        /// <summary>
        /// Serial HART link; the DoWork routines read its isDone flag after each command to count
        /// successful replies.
        /// </summary>
        public HART_class hart;
        Progress_form progressF;

        /// <summary>
        /// Cached general device data (identity, tags, PV/SV/TV/QV assignment, units, damping,
        /// ranges), filled by the read commands and read back by the Get_/Set_ helpers below.
        /// </summary>
        public _GENERIC_DEVICE_DATA generic_device_params;
        public VIEW_DEVICE_VARS view_deviceVars;
        /// <summary>
        /// Register table built once by CreateDeviceVar; ParseDeviceVariableData overwrites the
        /// Data of entries whose Index matches a register number in a reply.
        /// </summary>
        public _VARIABLE[] parameter_var;
        public _Rotameter_VarIndex rotameter_indx;

        public int index_graph_massive;
        /// <summary>
        /// Same value that the identification step checks in register 0xFF, although that check
        /// uses the literal 8.
        /// </summary>
        public const int TypeDevice = 8;

        #region Комбо боксы
        /// <summary>
        /// FlowUnit and CounterUnit pair HART unit codes with labels; SetComboBoxUnit_List_HART
        /// binds one of them to a combo box and selects the current code.
        /// </summary>
        public List<ComboItem_byte> FlowUnit;
        public List<ComboItem_byte> CounterUnit;

        /// <summary>
        /// Q_Unit_list and V_Unit_list use list positions as Ids, not HART codes; GetVolume takes
        /// the V_Unit_list Id directly (0 л, 1 м³).
        /// </summary>
        public List<ComboItem> DinamicVar_list;
        public List<ComboItem> Q_Unit_list;
        public List<ComboItem> V_Unit_list;
        /// <summary>
        /// Combines flow (Group 0) and counter (Group 1) codes, with 251 in its own Group 255; 251
        /// is also the constructor's default for TV/QV units.
        /// </summary>
        public List<ComboItem_byte> Unit_HART_list;
        /// <summary>
        /// Ids here are positions inside each group, so 0 and 1 occur in both groups and only Id
        /// plus Group identifies an entry.
        /// </summary>
        public List<ComboItem_byte> Unit_Display_list;
        public List<ComboItem_byte> Off_On_list;
        /// <summary>
        /// Ids are the raw alarm codes 0x00, 0x01 and 0xEF; Get_AlarmCode_forComboBox and
        /// Set_AlarmCode_forHART convert between these and list positions 0..2.
        /// </summary>
        public List<ComboItem_byte> AlarmCode_list;

        #endregion

        #region Events

        /// <summary>
        /// Raised only through onDetectReceive.
        /// </summary>
        public event Device_EventHandler DeviceParceDone;

        #endregion

        #region Background
        /// <summary>
        /// One shared worker slot: each start method replaces it with a new instance, so only the
        /// most recently started operation is reachable through this field.
        /// </summary>
        public BackgroundWorker device_background_worker;
        /// <summary>
        /// One-shot callback: a completion handler runs it on success and then sets it to null in
        /// every case, so it has to be assigned before each operation that needs it.
        /// </summary>
        public Action afterWorkerAction;
        #endregion

        #region Действия с прибором
        /// <summary>
        /// Filled by callers and drained by WriteData_DoWork; it has to be created and filled
        /// before WriteData, which reads its Count.
        /// </summary>
        public Queue<Action> writeWorkerActions;
        #endregion

        /// <summary>
        /// Sets safe defaults so the UI can render before any device is read, then builds the
        /// register table and combo lists. The initial worker has no handlers because every
        /// operation replaces it.
        /// </summary>
        public DeviceData(MainForm mains)
        {
            #region Конструктор
            main = mains;

            //Створюємо HART
            hart = new HART_class();

            //Створюємо структуру для даних про конкретний девайс
            generic_device_params = new _GENERIC_DEVICE_DATA();

            #region DEFAULT VALUES FOR HART
            //Ініціалізуємо менші змінні
            generic_device_params.AssemblyNumber = 0;
            // CurrentEna starts at 1 and the other identity fields at zero or empty until
            // Command_0 and the tag/message reads overwrite them.
            generic_device_params.Current = 0;
            generic_device_params.CurrentEna = 1;
            generic_device_params.date = DateTime.Now;
            generic_device_params.DESCRIPTION = "";
            generic_device_params.DeviceType = 0;
            generic_device_params.Hardware_Vers = 0;
            generic_device_params.ManufacturerCode = 0;
            generic_device_params.MESSAGE = "";

            generic_device_params.Pircent = 0;
            // Only two device variables are counted, while the limit arrays below hold four
            // entries, one per possible variable number.
            generic_device_params.DevVar_count = 2;

            generic_device_params.PV_Dempfing = 0;
            generic_device_params.SV_Dempfing = 0;

            generic_device_params.DevVar_LowerLimit = new float[] { 0, 0, 0, 0 };
            generic_device_params.PV_LowerRange = 0;
            generic_device_params.DevVar_MinimalDempfLimit = new float[] { 0, 0, 0, 0 };

            generic_device_params.DevVar_UpperLimit = new float[] { 0, 0, 0, 0 };
            generic_device_params.PV_UpperRange = 0;

            // Codes 138, 43 and 251 below are the Ids of "л/ч", "м³" and "неизвестно" in the unit
            // lists built by CreateListUnit.
            generic_device_params.PVunitsRange = 251;

            generic_device_params.PV_value = 10;
            generic_device_params.SV_value = 0;
            generic_device_params.TV_value = 0;
            generic_device_params.QV_value = 0;

            generic_device_params.DevVar_units_Limit = new byte[] { 0, 0, 0, 0 };

            generic_device_params.PV_unit_code = 138;
            generic_device_params.SV_unit_code = 43;
            generic_device_params.TV_unit_code = 251;
            generic_device_params.QV_unit_code = 251;

            generic_device_params.SerialNumber = 0;
            generic_device_params.Software_Vers = 0;
            generic_device_params.TAG = "";
            generic_device_params.LONG_TAG = "";
            // PV..QV slots point at device variables 0..3 by default; Get_DevVar_index reads these
            // numbers and SetComboBoxUnit_List_HART and Get_FlowDempfing depend on them.
            generic_device_params.PV_index = 0;
            generic_device_params.SV_index = 1;
            generic_device_params.TV_index = 2;
            generic_device_params.QV_index = 3;
            #endregion

            view_deviceVars = new VIEW_DEVICE_VARS();


            // The register table must exist before any read, because ParseDeviceVariableData and
            // the GetParameterVar helpers scan parameter_var.
            CreateDeviceVar();

            CreateListUnit();

            ViewDeviceVars_Init();


            // Placeholder worker so that Dispose in RunInternalProgram and the range setters has
            // an object on the first call.
            device_background_worker = new BackgroundWorker();
            device_background_worker.WorkerSupportsCancellation = true;
            device_background_worker.WorkerReportsProgress = true;

            writeWorkerActions = new Queue<Action>();
            #endregion
        }

        private void ViewDeviceVars_Init()
        {
        }
        /// <summary>
        /// Builds every combo source once in the constructor; the lists are shared, so binding the
        /// same list to two combo boxes shares their data source.
        /// </summary>
        private void CreateListUnit()
        {
            // Ids are HART unit codes; Get_FlowUnit_ComboBox and Get_FlowUnit_HART depend on this
            // exact order (e.g. 138 "л/ч" sits at position 2).
            FlowUnit = new List<ComboItem_byte>()
            {
                new ComboItem_byte(){Id=24, Text="л/c"},
                new ComboItem_byte(){Id=17, Text="л/мин"},
                new ComboItem_byte(){Id=138, Text="л/ч"},
                new ComboItem_byte(){Id=28, Text="м³/с"},
                new ComboItem_byte(){Id=131, Text="м³/мин"},
                new ComboItem_byte(){Id=19, Text="м³/ч"},
            };
            CounterUnit = new List<ComboItem_byte>()
            {
                new ComboItem_byte(){Id=41, Text="л"},
                new ComboItem_byte(){Id=43, Text="м³"},
            };

            Q_Unit_list = new List<ComboItem>()
            {
                //Flow
                new ComboItem(){Id=0, Text="л/c"},
                new ComboItem(){Id=1, Text="л/мин"},
                new ComboItem(){Id=2, Text="л/ч"},
                new ComboItem(){Id=3, Text="м³/с"},
                new ComboItem(){Id=4, Text="м³/мин"},
                new ComboItem(){Id=5, Text="м³/ч"},
                new ComboItem(){Id=6, Text="%"},
            };
            V_Unit_list = new List<ComboItem>()
            {
                //Volume
                new ComboItem(){Id=0, Text="л"},
                new ComboItem(){Id=1, Text="м³"},
            };

            // Group lets a consumer filter the list down to flow or counter units.
            Unit_HART_list = new List<ComboItem_byte>()
            {
                //Flow
                new ComboItem_byte(){Id=24, Text="л/c", Group=0},
                new ComboItem_byte(){Id=17, Text="л/мин", Group=0},
                new ComboItem_byte(){Id=138, Text="л/ч", Group=0},
                new ComboItem_byte(){Id=28, Text="м³/с", Group=0},
                new ComboItem_byte(){Id=131, Text="м³/мин", Group=0},
                new ComboItem_byte(){Id=19, Text="м³/ч", Group=0},
                //Counter
                new ComboItem_byte(){Id=41, Text="л", Group=1},
                new ComboItem_byte(){Id=43, Text="м³", Group=1},
                new ComboItem_byte(){Id=251, Text="неизвестно", Group=255},
            };

            Unit_Display_list = new List<ComboItem_byte>()
            {
                //Flow
                new ComboItem_byte(){Id=0, Text="л/c", Group=0},
                new ComboItem_byte(){Id=1, Text="л/мин", Group=0},
                new ComboItem_byte(){Id=2, Text="л/ч", Group=0},
                new ComboItem_byte(){Id=3, Text="м³/с", Group=0},
                new ComboItem_byte(){Id=4, Text="м³/мин", Group=0},
                new ComboItem_byte(){Id=5, Text="м³/ч", Group=0},
                //Counter
                new ComboItem_byte(){Id=0, Text="л", Group=1},
                new ComboItem_byte(){Id=1, Text="м³", Group=1},
                new ComboItem_byte(){Id=6, Text="%", Group=0},
            };

            Off_On_list = new List<ComboItem_byte>()
            {
                new ComboItem_byte(){Id=0, Text="выкл"},
                new ComboItem_byte(){Id=1, Text="вкл"},
            };

            // 0xEF is the third option, so its combo position is 2, not its code.
            AlarmCode_list = new List<ComboItem_byte>()
            {
                new ComboItem_byte(){Id=0, Text="High"},
                new ComboItem_byte(){Id=1, Text="Low"},
                new ComboItem_byte(){Id=0xEF, Text="Hold"},
            };

            DinamicVar_list = new List<ComboItem>()
            {
                new ComboItem(){Id=0, Text="Объемный расход"},
                new ComboItem(){Id=1, Text="Счетчик"},
            };
        }

        #region BGWorker
        /// <summary>
        /// Completion for read operations. Result true means the read finished, false comes from a
        /// cancellation check inside DoWork, and null means DoWork returned before setting Result
        /// (the identification early exits in Workflow_Read_Generic_Data_Device).
        /// </summary>
        private void DeviceBGWorker_Read_Completed(Object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker has already finished here, so this only marks the stale instance as
            // cancelled.
            device_background_worker.CancelAsync();
            main.progressBar1.Value = 0;
            main.progressBar1.Visible = false;
            main.button_StopProcess.Visible = false;
            main.label_Status.Text = "";
            // A null Result is handled separately because the cast to bool would fail on it.
            if (e.Result != null)
            {
                if ((bool)e.Result)
                {
                    ViewModel.WriteTerminal(main.richTextBox_Terminal, "Чтение данных", true);

                    // Polling is restarted only when the device form is showing and the user keeps
                    // periodic reading on; the start methods stop the timer so that ticks do not
                    // overlap a running worker.
                    if (main.device_form.Visible && main.device_form.checkBox_ReadingDevice.Checked)
                    {
                        main.device_form.timer_Reading.Start();
                    }
                    main.UpdateVisibleData();
                    // Runs only on success, after UpdateVisibleData, so the callback sees the
                    // freshly read values.
                    if (afterWorkerAction != null) afterWorkerAction();
                }
                else
                {
                    ViewModel.WriteTerminal(main.richTextBox_Terminal, "Чтение данных: Нет соединения!", false);
                    // Unchecking stops further periodic reads after a failed poll.
                    if (main.device_form.checkBox_ReadingDevice.Checked)
                    {
                        main.device_form.checkBox_ReadingDevice.Checked = false;
                    }

                }
            }
            else
            {
                // Null result means identification did not confirm the device, so the port is
                // closed and the connection icon switched off.
                ViewModel.WriteTerminal(main.richTextBox_Terminal, "Чтение данных: Отмена подключения!", false);
                main.PictureConnectStatus(false);

                main.deviceData.hart.ClosePort();
            }

            // Cleared on every outcome so that a callback is never carried into the next
            // operation.
            afterWorkerAction = null; //Сброс действия после завершения
        }
        /// <summary>
        /// Completion for write operations, range setting and WriteData; it expects Result to be
        /// set, because the bool cast has no null guard.
        /// </summary>
        private void DeviceBGWorker_Write_Completed(Object sender, RunWorkerCompletedEventArgs e)
        {
            device_background_worker.CancelAsync();
            main.progressBar1.Value = 0;
            main.progressBar1.Visible = false;
            main.button_StopProcess.Visible = false;
            main.label_Status.Text = "";

            // On success the same refresh sequence as a read runs, so values written and then
            // re-read appear immediately.
            if ((bool)e.Result)
            {
                ViewModel.WriteTerminal(main.richTextBox_Terminal, "Запись данных", true);
                if (main.device_form.Visible && main.device_form.checkBox_ReadingDevice.Checked)
                {
                    main.device_form.timer_Reading.Start();
                }
                main.UpdateVisibleData();
                if (afterWorkerAction != null) afterWorkerAction();
            }
            else
            {
                ViewModel.WriteTerminal(main.richTextBox_Terminal, "Запись данных: Нет соединения!", false);
                if (main.device_form.checkBox_ReadingDevice.Checked)
                {
                    main.device_form.checkBox_ReadingDevice.Checked = false;
                }
            }

            afterWorkerAction = null;
        }
        /// <summary>
        /// Completion for internal programs and calibration points; the terminal gets only a status
        /// line because RunInternalProgram already logged which program was started.
        /// </summary>
        private void DeviceBGWorker_InternalProg_Completed(Object sender, RunWorkerCompletedEventArgs e)
        {
            device_background_worker.CancelAsync();
            main.progressBar1.Value = 0;
            main.progressBar1.Visible = false;
            main.button_StopProcess.Visible = false;
            main.label_Status.Text = "";

            if ((bool)e.Result)
            {
                // The outcome reflects only whether Command_162 received a reply (data.isDone),
                // not the contents of the device's status bytes.
                ViewModel.WriteTerminal_status(main.richTextBox_Terminal, true);
                if (main.device_form.Visible && main.device_form.checkBox_ReadingDevice.Checked)
                {
                    main.device_form.timer_Reading.Start();
                }
                main.UpdateVisibleData();
                if (afterWorkerAction != null) afterWorkerAction();
            }
            else
            {
                ViewModel.WriteTerminal_status(main.richTextBox_Terminal, false);
                if (main.device_form.checkBox_ReadingDevice.Checked)
                {
                    main.device_form.checkBox_ReadingDevice.Checked = false;
                }
            }

            afterWorkerAction = null;
        }
        /// <summary>
        /// Completion for Search_Device. Success unlocks the menu and prints the identity. False
        /// means the user cancelled mid-read. Null means the device type or register 0xFF did not
        /// match, so the device is reported as not found.
        /// </summary>
        private void GenericDataDeviceBGWorker_Completed(Object sender, RunWorkerCompletedEventArgs e)
        {
            device_background_worker.CancelAsync();
            main.progressBar1.Value = 0;
            main.progressBar1.Visible = false;
            main.button_StopProcess.Visible = false;
            main.label_Status.Text = "";
            // Same null guard as the read handler; the not-found and cancel branches both close
            // the port, so a new search must reopen it.
            if (e.Result != null)
            {
                if ((bool)e.Result)
                {
                    ViewModel.WriteTerminal(main.richTextBox_Terminal, "Чтение прибора", true);
                    main.connect_form.PrintInfoAboutDevice();
                    main.UnLockMenu();
                    main.PictureConnectStatus(true);
                    main.UpdateVisibleData();
                    if (afterWorkerAction != null) afterWorkerAction();
                }
                else
                {
                    ViewModel.WriteTerminal(main.richTextBox_Terminal, "Чтение прибора: Отмена подключения!", false);
                    main.PictureConnectStatus(false);
                    main.connect_form.pictureBox1.Image = Resources.switch_off;
                    main.deviceData.hart.ClosePort();
                }
            }
            else
            {
                // Reached when identification stopped early, for example a device type outside the
                // 0xB2B family or register 0xFF not equal to 8.
                ViewModel.WriteTerminal(main.richTextBox_Terminal, "Чтение прибора: Прибор не найден!", false);
                main.PictureConnectStatus(false);
                main.connect_form.pictureBox1.Image = Resources.switch_off;
                main.deviceData.hart.ClosePort();
            }

            afterWorkerAction = null;
        }

        /// <summary>
        /// Only the percentage is used; text passed as UserState by ReportProgress(1, "...") is
        /// ignored here.
        /// </summary>
        private void DeviceBGWorker_ProgressChanged(Object sender, ProgressChangedEventArgs e)
        {
            main.progressBar1.Value = e.ProgressPercentage;
        }
        #endregion

        #region Методы HART

        /// <summary>
        /// Sets the connection format and rate before opening, because they apply to the port as it
        /// is opened; 1200 baud is the HART FSK rate.
        /// </summary>
        public bool OpenPort(string PortName)
        {
            // Polling-address framing is used for the initial short-frame exchange with the
            // device.
            hart.HartSettings.formatConnect = _POLLING.Polling_addres;
            hart.BaudeRate = 1200;
            hart.OpenPort(PortName);
            return hart.IsOpen;
        }
        public void ClosePort()
        {
            hart.ClosePort();
        }

        /// <summary>
        /// Builds the register map: 0x01..0x1B as uint16 (27 entries), 0x1D as uint32, 0x1E..0x2E
        /// as float (17) and 0x37..0x41 as float (11), 56 entries in all. Register numbers outside
        /// these ranges are not kept, so replies carrying them are skipped by
        /// ParseDeviceVariableData.
        /// </summary>
        private void CreateDeviceVar()
        {
            List<_VARIABLE> variableIndx = new List<_VARIABLE>();

            // The upper bound is exclusive, so the last uint16 register is 0x1B and 0x1C is not
            // included.
            for (byte i = 1; i < 0x1C; i++)
            {
                variableIndx.Add(new _VARIABLE(i, "uint16", 0, true));
            }
            // The only uint32 register; it is read and written through the float commands
            // (152/153) because it also takes four bytes.
            variableIndx.Add(new _VARIABLE(0x1D, "uint32", 0, true));
            for (byte i = 0x1e; i < 0x2F; i++)
            {
                variableIndx.Add(new _VARIABLE(i, "float", 0, true));
            }
            // Registers 0x2F..0x36 are not included between the two float ranges.
            for (byte i = 0x37; i < 0x42; i++)
            {
                variableIndx.Add(new _VARIABLE(i, "float", 0, true));
            }

            parameter_var = variableIndx.ToArray();
        }

        /// <summary>
        /// Uses the same DoWork as Read_Generic_Data_Device but the connect-time completion
        /// handler, which unlocks the menu on success and reports "not found" on a null result. The
        /// progress maximum of 10 matches the last ReportProgress in the workflow.
        /// </summary>
        public void Search_Device()
        {
            main.label_Status.Text = "Поиск устройства";
            main.progressBar1.Maximum = 10;
            main.progressBar1.Visible = true;
            main.button_StopProcess.Visible = true;

            // A new worker every time avoids stacking handlers on the previous instance, which
            // would run each DoWork and completion twice.
            device_background_worker = new BackgroundWorker();
            device_background_worker.WorkerSupportsCancellation = true;
            device_background_worker.WorkerReportsProgress = true;
            device_background_worker.RunWorkerCompleted += GenericDataDeviceBGWorker_Completed;
            device_background_worker.ProgressChanged += new ProgressChangedEventHandler(DeviceBGWorker_ProgressChanged);
            device_background_worker.DoWork += Workflow_Read_Generic_Data_Device;
            device_background_worker.RunWorkerAsync();
        }
        /// <summary>
        /// Re-reads the full identity and configuration of an already connected device; it uses the
        /// ordinary read completion, so success also restarts periodic polling.
        /// </summary>
        public void Read_Generic_Data_Device()
        {
            main.label_Status.Text = "Чтение информации о приборе";
            main.progressBar1.Maximum = 10;
            main.progressBar1.Visible = true;
            main.button_StopProcess.Visible = true;

            device_background_worker = new BackgroundWorker();
            device_background_worker.WorkerSupportsCancellation = true;
            device_background_worker.WorkerReportsProgress = true;
            device_background_worker.RunWorkerCompleted += DeviceBGWorker_Read_Completed;
            device_background_worker.ProgressChanged += new ProgressChangedEventHandler(DeviceBGWorker_ProgressChanged);
            device_background_worker.DoWork += Workflow_Read_Generic_Data_Device;
            device_background_worker.RunWorkerAsync();
        }
        /// <summary>
        /// Periodic poll started by the device form's timer; the timer is stopped first and
        /// DeviceBGWorker_Read_Completed restarts it, so at most one poll runs at a time.
        /// </summary>
        public void PeriodReadDeviceVars_for_DeviceForm()
        {
            // Stopping only when periodic reading is enabled keeps a manual read from touching a
            // timer the user has switched off.
            if (main.device_form.checkBox_ReadingDevice.Checked) main.device_form.timer_Reading.Stop();

            main.label_Status.Text = "Опрос прибора";
            main.progressBar1.Maximum = 3;
            main.progressBar1.Visible = true;
            main.button_StopProcess.Visible = true;

            device_background_worker = new BackgroundWorker();
            device_background_worker.WorkerSupportsCancellation = true;
            device_background_worker.WorkerReportsProgress = true;
            device_background_worker.RunWorkerCompleted += DeviceBGWorker_Read_Completed;
            device_background_worker.ProgressChanged += new ProgressChangedEventHandler(DeviceBGWorker_ProgressChanged);
            device_background_worker.DoWork += main.device_form.PeriodReadDeviceVars_backgroundWorker_DoWork;
            device_background_worker.RunWorkerAsync();
        }
        /// <summary>
        /// One-off read with the same wiring and DoWork as the periodic poll.
        /// </summary>
        public void ReadDeviceVars_for_DeviceForm()
        {
            if (main.device_form.checkBox_ReadingDevice.Checked) main.device_form.timer_Reading.Stop();

            main.label_Status.Text = "Опрос прибора";
            main.progressBar1.Maximum = 3;
            main.progressBar1.Visible = true;
            main.button_StopProcess.Visible = true;

            device_background_worker = new BackgroundWorker();
            device_background_worker.WorkerSupportsCancellation = true;
            device_background_worker.WorkerReportsProgress = true;
            device_background_worker.RunWorkerCompleted += DeviceBGWorker_Read_Completed;
            device_background_worker.ProgressChanged += new ProgressChangedEventHandler(DeviceBGWorker_ProgressChanged);
            device_background_worker.DoWork += main.device_form.PeriodReadDeviceVars_backgroundWorker_DoWork;
            device_background_worker.RunWorkerAsync();
        }

        /// <summary>
        /// The write DoWork lives in the device form; a maximum of 7 is set because it reports up
        /// to seven steps.
        /// </summary>
        public void WriteDeviceVars_for_DeviceForm()
        {
            if (main.device_form.checkBox_ReadingDevice.Checked) main.device_form.timer_Reading.Stop();

            main.label_Status.Text = "Сохранение данных";
            main.progressBar1.Maximum = 7;
            main.progressBar1.Visible = true;
            main.button_StopProcess.Visible = true;

            device_background_worker = new BackgroundWorker();
            device_background_worker.WorkerSupportsCancellation = true;
            device_background_worker.WorkerReportsProgress = true;
            device_background_worker.RunWorkerCompleted += DeviceBGWorker_Write_Completed;
            device_background_worker.ProgressChanged += new ProgressChangedEventHandler(DeviceBGWorker_ProgressChanged);
            device_background_worker.DoWork += main.device_form.WriteDeviceParam_DoWork;
            device_background_worker.RunWorkerAsync();
        }
        /// <summary>
        /// Calibration-form variant that reuses the device form's write routine and leaves the
        /// polling timer running.
        /// </summary>
        public void WriteDeviceVars_for_CalibrationForm()
        {
            main.label_Status.Text = "Сохранение данных";
            main.progressBar1.Maximum = 7;
            main.progressBar1.Visible = true;
            main.button_StopProcess.Visible = true;

            device_background_worker = new BackgroundWorker();
            device_background_worker.WorkerSupportsCancellation = true;
            device_background_worker.WorkerReportsProgress = true;
            device_background_worker.RunWorkerCompleted += DeviceBGWorker_Write_Completed;
            device_background_worker.ProgressChanged += new ProgressChangedEventHandler(DeviceBGWorker_ProgressChanged);
            device_background_worker.DoWork += main.device_form.WriteDeviceParam_DoWork;
            device_background_worker.RunWorkerAsync();
        }
        /// <summary>
        /// Runs the queued writeWorkerActions in order on a worker thread. The maximum is Count + 1
        /// because DoWork first reports 1 and then one step per action: with 3 actions the maximum
        /// is 4 and it reports 1, 2, 3, 4.
        /// </summary>
        public void WriteData()
        {
            main.label_Status.Text = "Сохранение данных";
            // Count is read before the worker starts, so actions queued afterwards still run but
            // overflow the bar's maximum.
            main.progressBar1.Maximum = writeWorkerActions.Count + 1;
            main.progressBar1.Visible = true;
            main.button_StopProcess.Visible = true;

            device_background_worker = new BackgroundWorker();
            device_background_worker.WorkerSupportsCancellation = true;
            device_background_worker.WorkerReportsProgress = true;
            device_background_worker.RunWorkerCompleted += DeviceBGWorker_Write_Completed;
            device_background_worker.ProgressChanged += new ProgressChangedEventHandler(DeviceBGWorker_ProgressChanged);
            device_background_worker.DoWork += WriteData_DoWork;
            device_background_worker.RunWorkerAsync();
        }
        /// <summary>
        /// Each action runs on the worker thread, so an action that touches controls has to marshal
        /// to the UI thread itself.
        /// </summary>
        public void WriteData_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            //Первый фейк
            worker.ReportProgress(1);
            // Progress starts at 2 because 1 was already reported before the first action.
            int progress = 2;

            // Dequeuing empties the queue, so the same actions are never replayed by a later
            // WriteData.
            while (writeWorkerActions.Count > 0)
            {
                Action act = writeWorkerActions.Dequeue();
                act();
                worker.ReportProgress(progress);
                progress++;
            }

            // UI updates must run on the form's thread; Invoke blocks until the refresh has
            // finished.
            main.Invoke(new EventHandler(delegate
            {
                main.UpdateVisibleData();
            }));

            e.Result = true; //DONE!!!!
        }
        /// <summary>
        /// Sends Command_162 with the program number followed by data: num 91 with data {3} becomes
        /// {91, 3}. Program 91 uses the calibration routine, which then reads sendData[1], so data
        /// must hold at least one byte in that case.
        /// </summary>
        public void RunInternalProgram(byte num, byte[] data)
        {
            //Start Run Internal Program
            if (main.device_form.checkBox_ReadingDevice.Checked) main.device_form.timer_Reading.Stop();

            // The payload is built before the port check, so logging and the worker only see the
            // combined array.
            List<byte> sendData = new List<byte>();
            sendData.Add(num);
            for (int i = 0; i < data.Length; i++)
            {
                sendData.Add(data[i]);
            }

            //Check Port
            if (!hart.IsOpen)
            {
                ViewModel.WriteTerminal(main.richTextBox_Terminal, "Выполнение внутренней программы: " + num.ToString() + ". Нет подключения!", false);
                return;
            }

            ViewModel.WriteTerminal_string(main.richTextBox_Terminal, "Выполнение внутренней программы: " + num.ToString());
            main.label_Status.Text = "Выполнение внутренней программы: " + num.ToString();

            // The previous worker is released before the field is overwritten.
            device_background_worker.Dispose();

            device_background_worker = new BackgroundWorker();
            device_background_worker.WorkerSupportsCancellation = true;
            device_background_worker.WorkerReportsProgress = true;
            device_background_worker.RunWorkerCompleted += DeviceBGWorker_InternalProg_Completed;
            device_background_worker.ProgressChanged += new ProgressChangedEventHandler(DeviceBGWorker_ProgressChanged);
            // 91 is the one number routed to CalibrationDot_DoWork; all others go through the
            // generic routine.
            if (num == 91) //Calibration Dot
            {
                device_background_worker.DoWork += CalibrationDot_DoWork;
            }
            else
            {
                device_background_worker.DoWork += InternalProgram_DoWork;
            }

            main.progressBar1.Value = 0;
            main.progressBar1.Maximum = 3;
            main.progressBar1.Visible = true;
            main.button_StopProcess.Visible = true;
            // The payload is passed as the argument and read back from e.Argument in DoWork.
            device_background_worker.RunWorkerAsync(sendData.ToArray());
        }
        /// <summary>
        /// Sends Command 37 on a worker and reports through the write completion, so the view
        /// refreshes after the lower range is set.
        /// </summary>
        public void HART_Set_LowerRange()
        {
            device_background_worker.Dispose();

            device_background_worker = new BackgroundWorker();
            device_background_worker.WorkerSupportsCancellation = true;
            device_background_worker.WorkerReportsProgress = true;
            device_background_worker.RunWorkerCompleted += DeviceBGWorker_Write_Completed;
            device_background_worker.ProgressChanged += new ProgressChangedEventHandler(DeviceBGWorker_ProgressChanged);
            device_background_worker.DoWork += SetLowerRange_DoWork;

            main.progressBar1.Value = 0;
            main.progressBar1.Maximum = 3;
            main.progressBar1.Visible = true;
            main.button_StopProcess.Visible = true;
            device_background_worker.RunWorkerAsync();
        }
        /// <summary>
        /// Same path as HART_Set_LowerRange but with Command 36 for the upper range.
        /// </summary>
        public void HART_Set_UpperRange()
        {
            device_background_worker.Dispose();

            device_background_worker = new BackgroundWorker();
            device_background_worker.WorkerSupportsCancellation = true;
            device_background_worker.WorkerReportsProgress = true;
            device_background_worker.RunWorkerCompleted += DeviceBGWorker_Write_Completed;
            device_background_worker.ProgressChanged += new ProgressChangedEventHandler(DeviceBGWorker_ProgressChanged);
            device_background_worker.DoWork += SetUpperRange_DoWork;

            main.progressBar1.Value = 0;
            main.progressBar1.Maximum = 3;
            main.progressBar1.Visible = true;
            main.button_StopProcess.Visible = true;
            device_background_worker.RunWorkerAsync();
        }

        /// <summary>
        /// Raises DeviceParceDone only when a subscriber is attached, so calling it with no
        /// listeners is a no-op.
        /// </summary>
        protected virtual void onDetectReceive(Device_EventArgs e)
        {
            if (DeviceParceDone != null)
            {
                DeviceParceDone(this, e);
            }
        }

        #endregion

        /// <summary>
        /// Sends a command and waits for the reply; if bit 0x80 of the first status byte is set
        /// (HART's communication-error flag) it retries up to 4 more times with the third argument
        /// false and stops at the first complete reply whose Status1 is 0. The last reply is
        /// returned even if every retry failed.
        /// </summary>
        public _INPUT_DATA HART_CMD_Transmitt(byte cmd, byte[] outdat)
        {
            _INPUT_DATA reply;
            // Command 0 is the only command sent with the third argument false on the first
            // attempt.
            if (cmd == 0)
                reply = hart.ReadWait(cmd, outdat, false);
            else
                reply = hart.ReadWait(cmd, outdat, true);

            // Retries start only on the 0x80 bit; other non-zero status values are returned after
            // a single attempt.
            if ((reply.Status1 & 0x80) == 0x80)
            {
                for (int i = 0; i < 4; i++)
                {
                    reply = hart.ReadWait(cmd, outdat, false);
                    if (reply.isDone & reply.Status1 == 0)
                        break;
                }
            }

            return reply;
        }

        /// <summary>
        /// Formats a reply for the terminal as {colour, summary, detail}. Examples: no reply gives
        /// Red "нет ответа"; a checksum mismatch gives Purple; Status1 0x88 gives Red with both the
        /// device-error and CHK texts; Status1 0x40 gives Purple "команда не поддерживается";
        /// anything else stays Green and gets "...OK".
        /// </summary>
        private string[] CreateOutputMessage(byte inputcmd, _INPUT_DATA indat)
        {
            string[] outformat = new string[3];

            string t_color = "Green";
            string detail = "";
            string summary = "Команда " + inputcmd.ToString();
            // Without a reply only the outgoing frame is shown, because no report string or status
            // exists yet.
            if (indat.isDone == false)
            {
                detail = hart.OutString + '\r';
                summary += " нет ответа ";
                t_color = "Red";
            }
            else
            {
                detail = hart.OutString + '\r';
                detail += hart.ReportString + '\r';
                detail += "CHK: " + indat.Check.ToString() + '\r';

                if (indat.Check == false)
                {
                    summary += " не совпал CHK" + '\r';
                    t_color = "Purple";
                }
                else
                {
                    // The 0x08 bit is examined only inside the 0x80 branch, where the first status
                    // byte carries error flags.
                    if ((indat.Status1 & 0x80) == 0x80)
                    {
                        summary += " ошибка устройства";
                        t_color = "Red";
                        if ((indat.Status1 & 0x8) == 0x8)
                        {
                            summary += " не совпал CHK";
                        }
                        detail += "Status1: " + indat.Status1.ToString() + '\r';
                    }
                    else if ((indat.Status1 & 0x40) == 0x40)
                    {
                        // 0x40 is tested only when 0x80 is clear, so a byte carrying both bits is
                        // reported as a device error.
                        detail += "Status1: " + indat.Status1.ToString() + '\r';
                        summary += " команда не поддерживается " + '\r';
                        t_color = "Purple";
                    }
                    else
                    {
                        detail += "Status1: " + indat.Status1.ToString() + '\r';
                    }
                    detail += "Status2: " + indat.Status2.ToString();
                }
            }
            // The colour doubles as the success flag: "...OK" is added only when no branch changed
            // it from Green.
            if (t_color == "Green")
            {
                summary += " ...OK";
            }

            outformat[0] = t_color;
            outformat[1] = summary;
            outformat[2] = detail;

            return outformat;
        }

        /// <summary>
        /// Starts a generic internal program; the half-second pauses before and after Command_162
        /// give the device time between frames, and Result depends only on whether a reply arrived.
        /// </summary>
        private void InternalProgram_DoWork(Object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.ReportProgress(1);

            // Runs on the worker thread, so sleeping here does not freeze the UI.
            Thread.Sleep(500);

            byte[] dat = (byte[])e.Argument;

            _INPUT_DATA data = main.cmd_hart.Command_162_Start_Internal_Programm(dat, true);

            Thread.Sleep(500);

            worker.ReportProgress(3);

            // The completion handler casts Result to bool, so both branches set it.
            if (data.isDone) e.Result = true;
            else e.Result = false;
        }
        /// <summary>
        /// Runs calibration program 91 and, on a reply, tells the settings form which point was
        /// captured; sendData[0] is 91 and sendData[1] is the point number given by the caller.
        /// </summary>
        private void CalibrationDot_DoWork(Object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.ReportProgress(1);

            Thread.Sleep(500);

            byte[] sendData = (byte[])e.Argument;

            _INPUT_DATA data = main.cmd_hart.Command_162_Start_Internal_Programm(sendData, true);

            worker.ReportProgress(2);

            // The point is marked only when the device answered, so an unanswered calibration
            // leaves the settings form unchanged.
            if (data.isDone)
            {
                main.setting_form.Invoke(new EventHandler(delegate
                {
                    // Invoke marshals to the settings form's thread and waits for UpdateDot to
                    // finish before Result is set.
                    main.setting_form.UpdateDot(sendData[1]);
                }));
                e.Result = true;
            }
            else
            {
                e.Result = false;
            }

            Thread.Sleep(500);

            worker.ReportProgress(3);
        }
        /// <summary>
        /// Sends Command 37 between two half-second pauses.
        /// </summary>
        private void SetLowerRange_DoWork(Object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.ReportProgress(1);

            Thread.Sleep(500);

            // The write completion reports success only when the device accepted the command.
            bool accepted = main.cmd_hart.Command_37_Set_PV_Lower_Range();

            Thread.Sleep(500);

            worker.ReportProgress(2);

            e.Result = accepted;
        }
        /// <summary>
        /// Mirror of SetLowerRange_DoWork that sends Command 36.
        /// </summary>
        private void SetUpperRange_DoWork(Object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.ReportProgress(1);

            Thread.Sleep(500);

            // As with the lower range, success means the device accepted the command.
            bool accepted = main.cmd_hart.Command_36_Set_PV_Upper_Range();

            Thread.Sleep(500);

            worker.ReportProgress(2);

            e.Result = accepted;
        }

        /// <summary>
        /// Connect/read sequence. Command 0 identifies the device; only the 0xB2B type family with
        /// register 0xFF equal to 8 continues. The rest reads message, tag/descriptor/date, sensor
        /// info, device info, loop configuration, assembly number, variable assignments, long tag,
        /// device variable 1 info and finally the device form's registers, checking for
        /// cancellation between steps. Each wrapper stores its parsed data in generic_device_params
        /// or parameter_var.
        /// </summary>
        private void Workflow_Read_Generic_Data_Device(Object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            worker.ReportProgress(1);

            // Counts replies for which hart.isDone was true, one per command.
            int cnt_IsDone = 0;

            //Read ID
            main.cmd_hart.Command_0_Read_ID();
            if (hart.isDone) cnt_IsDone++;
            // Only the low 12 bits of DeviceType are compared, so higher bits in the code returned
            // by Command 0 do not affect the match.
            if ((main.deviceData.generic_device_params.DeviceType & 0xFFF) == 0xB2B) //Расходомер
            {
                byte[] dat = new byte[1];
                dat[0] = 0xFF;
                // Register 0xFF is read on its own; the check below requires it to hold 8.
                _VARIABLE[] d = main.cmd_hart.Command_150_READ_INT_REGISTER(dat, true);
                // These early returns leave e.Result null, which the completion handlers treat as
                // "device not found" or "connection cancelled" and close the port; the progress
                // value 10 fills the bar first.
                if (d.Length == 0) { worker.ReportProgress(10); return; }
                // Data is boxed, so Convert.ToInt32 is used to compare it regardless of its stored
                // numeric type.
                if (Convert.ToInt32(d[0].Data) != 8) { worker.ReportProgress(10); return; }
                if (hart.isDone) cnt_IsDone++;
            }
            else
            {
                worker.ReportProgress(10); return;
            }
            //Read Message
            worker.ReportProgress(1, "Чтение информации о приборе");
            // Cancellation sets Result false, which the handlers distinguish from the null result
            // of a failed identification.
            if (worker.CancellationPending) { e.Result = false; return; }
            main.cmd_hart.Command_12_ReadMessage();
            if (hart.isDone) cnt_IsDone++;
            if (worker.CancellationPending) { e.Result = false; return; }
            worker.ReportProgress(2);
            //Read Tag descr date
            main.cmd_hart.Command_13_ReadTagDescrDate();
            if (hart.isDone) cnt_IsDone++;
            if (worker.CancellationPending) { e.Result = false; return; }
            worker.ReportProgress(3);
            //Read Sensor Info
            main.cmd_hart.Command_14_ReadSensorInfo();
            if (hart.isDone) cnt_IsDone++;
            if (worker.CancellationPending) { e.Result = false; return; }
            worker.ReportProgress(4);
            //Read Internal Configuration
            main.cmd_hart.Command_15_ReadDeviceInfo();
            if (hart.isDone) cnt_IsDone++;
            if (worker.CancellationPending) { e.Result = false; return; }
            worker.ReportProgress(5);
            //Read Internal Current Configuration
            main.cmd_hart.Command_7_ReadLoopConfiguration();
            if (hart.isDone) cnt_IsDone++;
            if (worker.CancellationPending) { e.Result = false; return; }
            worker.ReportProgress(6);
            //Read Assembly Number
            main.cmd_hart.Command_16_ReadAssemblyNum();
            if (hart.isDone) cnt_IsDone++;
            if (worker.CancellationPending) { e.Result = false; return; }
            worker.ReportProgress(7);
            //Read Dynamic variable ASSIGNMENS for ROTAMETER
            main.cmd_hart.Command_50_Read_Dynamic_Var_Assigments();
            if (hart.isDone) cnt_IsDone++;
            if (worker.CancellationPending) { e.Result = false; return; }
            worker.ReportProgress(8);
            //Read LONG TAG
            main.cmd_hart.Command_20_ReadLongTag();
            if (hart.isDone) cnt_IsDone++;
            if (worker.CancellationPending) { e.Result = false; return; }
            main.cmd_hart.Command_54_ReadDeviceVarInfo(1);
            if (hart.isDone) cnt_IsDone++;
            if (worker.CancellationPending) { e.Result = false; return; }

            worker.ReportProgress(9, "Чтение параметров прибора");
            // The device form reads its own register set; a successful read adds one more to the
            // count.
            if (main.device_form.Read_DeviceVariable()) cnt_IsDone++;

            worker.ReportProgress(10);


            // Once identification has passed, Result is true whatever hart.isDone reported for the
            // later commands.
            e.Result = true;
            main.Invoke(new EventHandler(delegate
            {
                if (cnt_IsDone < 12)
                {
                }
            }));


        }
        /// <summary>
        /// Same command sequence without the identification gate, working on a worker supplied by
        /// the caller. It marshals the outcome to connect_form itself: any successful reply unlocks
        /// the menu, while zero replies shows a "not found" message box. Cancellation returns
        /// without telling the UI.
        /// </summary>
        private void Workflow_loading_Data_Device(BackgroundWorker background)
        {
            int cnt_IsDone = 0;

            //Read ID
            main.cmd_hart.Command_0_Read_ID();
            if (hart.isDone) cnt_IsDone++;
            // Register 0xFF is read for the 0xB2B family, but its value is not checked here.
            if ((main.deviceData.generic_device_params.DeviceType & 0xFFF) == 0xB2B) //Расходомер
            {
                byte[] dat = new byte[1];
                dat[0] = 0xFF;
                main.cmd_hart.Command_150_READ_INT_REGISTER(dat, true);
                if (hart.isDone) cnt_IsDone++;
            }

            //Read Message
            background.ReportProgress(1, "Чтение информации о приборе");
            if (background.CancellationPending) return;
            main.cmd_hart.Command_12_ReadMessage();
            if (hart.isDone) cnt_IsDone++;
            if (background.CancellationPending) return;
            background.ReportProgress(2);
            //Read Tag descr date
            main.cmd_hart.Command_13_ReadTagDescrDate();
            if (hart.isDone) cnt_IsDone++;
            if (background.CancellationPending) return;
            background.ReportProgress(3);
            //Read Sensor Info
            main.cmd_hart.Command_14_ReadSensorInfo();
            if (hart.isDone) cnt_IsDone++;
            if (background.CancellationPending) return;
            background.ReportProgress(4);
            //Read Internal Configuration
            main.cmd_hart.Command_15_ReadDeviceInfo();
            if (hart.isDone) cnt_IsDone++;
            if (background.CancellationPending) return;
            background.ReportProgress(4);
            //Read Internal Current Configuration
            main.cmd_hart.Command_7_ReadLoopConfiguration();
            if (hart.isDone) cnt_IsDone++;
            if (background.CancellationPending) return;
            background.ReportProgress(5);
            //Read Assembly Number
            main.cmd_hart.Command_16_ReadAssemblyNum();
            if (hart.isDone) cnt_IsDone++;
            if (background.CancellationPending) return;
            //Read Dynamic variable ASSIGNMENS for ROTAMETER
            main.cmd_hart.Command_50_Read_Dynamic_Var_Assigments();
            if (hart.isDone) cnt_IsDone++;
            if (background.CancellationPending) return;
            background.ReportProgress(6);
            //Read LONG TAG
            main.cmd_hart.Command_20_ReadLongTag();
            if (hart.isDone) cnt_IsDone++;

            background.ReportProgress(7);

            // Invoke runs the UI update on connect_form's thread and blocks the worker until it
            // completes.
            main.connect_form.Invoke(new EventHandler(delegate
            {
                if (cnt_IsDone != 0)
                {
                    main.connect_form.PrintInfoAboutDevice();
                    main.UnLockMenu();
                    main.PictureConnectStatus(true);
                }
                else
                {
                    MessageBox.Show("Устройство не найдено!", "Ошибка");
                    main.PictureConnectStatus(false);
                }
            }));
        }

        /// <summary>
        /// Decodes a register reply into parameter_var. Commands 150/151 carry [index, hi, lo]
        /// triplets for 16-bit registers; 152/153 carry [index, b3, b2, b1, b0] groups for float
        /// and uint32. Bytes arrive most significant first and are reversed into BitConverter's
        /// little-endian order.
        /// </summary>
        public void ParseDeviceVariableData(_INPUT_DATA indata)
        {
            //Read Int Data
            if (indata.CMD == 150 | indata.CMD == 151)
            {
                // The scan advances one byte at a time; after a matching register it skips that
                // register's data bytes, and when no 16-bit register matches, the next byte is
                // read as an index.
                for (int i = 0; i < indata.InData.Length; i++)
                {
                    // An index plus two data bytes needs i + 2 to be a valid position, so a
                    // trailing partial triplet is ignored.
                    if (i + 2 < indata.InData.Length)
                    {
                        byte indx = indata.InData[i];
                        byte[] dt = new byte[2];
                        // Example: bytes [0x05, 0x12, 0x34] give dt = {0x34, 0x12}, which reads as
                        // 0x1234 = 4660 for register 5.
                        dt[1] = indata.InData[i + 1];
                        dt[0] = indata.InData[i + 2];
                        short value_int = System.BitConverter.ToInt16(dt, 0);
                        UInt16 value_uint = System.BitConverter.ToUInt16(dt, 0);
                        // Both signed and unsigned readings are prepared; the register's declared
                        // Type chooses which one is stored.
                        if (parameter_var != null)
                        {
                            for (int j = 0; j < parameter_var.Length; j++)
                            {
                                if (parameter_var[j].Index == indx)
                                {
                                    if (parameter_var[j].Type == "uint16" | parameter_var[j].Type == "int16")
                                    {
                                        if (parameter_var[j].Type == "uint16") parameter_var[j].Data = value_uint;
                                        else parameter_var[j].Data = value_int;
                                        parameter_var[j].Update = false;
                                        // Together with the loop's i++ this moves past the two
                                        // data bytes to the next index.
                                        i += 2;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //Read Float Data
            if (indata.CMD == 152 | indata.CMD == 153)
            {
                // Float and uint32 registers share these commands because both take four bytes.
                for (int i = 0; i < indata.InData.Length; i++)
                {
                    // A group needs four bytes after the index, so a partial group at the end is
                    // skipped.
                    if (i + 4 < indata.InData.Length)
                    {
                        byte indx = indata.InData[i];
                        byte[] dt = new byte[4];
                        if (parameter_var != null)
                        {
                            for (int j = 0; j < parameter_var.Length; j++)
                            {
                                if (parameter_var[j].Index == indx)
                                {
                                    if (parameter_var[j].Type == "float")
                                    {
                                        // Example: bytes [0x1E, 0x3F, 0x80, 0x00, 0x00] give dt =
                                        // {00, 00, 80, 3F}, which decodes to 1.0f for register
                                        // 0x1E.
                                        dt[3] = indata.InData[i + 1];
                                        dt[2] = indata.InData[i + 2];
                                        dt[1] = indata.InData[i + 3];
                                        dt[0] = indata.InData[i + 4];
                                        float value = System.BitConverter.ToSingle(dt, 0);
                                        parameter_var[j].Data = value;
                                        parameter_var[j].Update = false;
                                        i += 4;
                                        break;
                                    }
                                    else if (parameter_var[j].Type == "uint32")
                                    {
                                        // The uint32 register (0x1D) is decoded as a signed Int32,
                                        // so values from 0x80000000 upward come out negative.
                                        dt[3] = indata.InData[i + 1];
                                        dt[2] = indata.InData[i + 2];
                                        dt[1] = indata.InData[i + 3];
                                        dt[0] = indata.InData[i + 4];
                                        int value = System.BitConverter.ToInt32(dt, 0);
                                        parameter_var[j].Data = value;
                                        parameter_var[j].Update = false;
                                        i += 4;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reads the given registers in batches through Command 150 (9 per frame) and Command 153
        /// (5 per frame); replies update parameter_var through the command wrappers. Both arrays
        /// must be non-null; if both are empty it returns false.
        /// </summary>
        public bool Read_DeviceVariable(_VARIABLE[] int_vars, _VARIABLE[] float_vars)
        {
            bool status = false;

            List<byte> indxs = new List<byte>();
            //uint16 1-8
            //uint16 9-15
            if (int_vars.Length != 0)
            {
                int j = 0;
                for (int i = 0; i < int_vars.Length; i++)
                {
                    indxs.Add(int_vars[i].Index);
                    j++;
                    // j reaches 9 before a frame is sent, so 20 int registers go out as 9, 9 and
                    // then the remaining 2.
                    if (j > 8)
                    {
                        _VARIABLE[] back = main.cmd_hart.Command_150_READ_INT_REGISTER(indxs.ToArray(), true);
                        // Each batch overwrites status, so the return value is the outcome of the
                        // last frame sent.
                        if (back.Length != 0) { status = true; } else { status = false; }
                        j = 0;
                        indxs.Clear();
                    }
                }
                // Sends whatever is left over after the full batches of 9.
                if (indxs.Count > 0)
                {
                    _VARIABLE[] back = main.cmd_hart.Command_150_READ_INT_REGISTER(indxs.ToArray(), true);
                    if (back.Length != 0) { status = true; } else { status = false; }
                }
            }

            //float 1-5
            //float 5-10
            if (float_vars.Length != 0)
            {
                int j = 0;
                indxs.Clear();
                for (int i = 0; i < float_vars.Length; i++)
                {
                    indxs.Add(float_vars[i].Index);
                    j++;
                    // Float batches hold 5 registers: 12 floats go out as 5, 5 and 2.
                    if (j > 4)
                    {
                        _VARIABLE[] back = main.cmd_hart.Command_153_READ_FLOAT_REGISTER(indxs.ToArray(), true);
                        if (back.Length != 0) { status = true; } else { status = false; }
                        j = 0;
                        indxs.Clear();
                    }
                }

                if (indxs.Count > 0)
                {
                    _VARIABLE[] back = main.cmd_hart.Command_153_READ_FLOAT_REGISTER(indxs.ToArray(), true);
                    if (back.Length != 0) { status = true; } else { status = false; }
                }
            }

            // True when the last frame sent returned data, false otherwise.
            return status;
        }

        /// <summary>
        /// Writes register values through Command 151 (9 int registers per frame) and Command 152
        /// (5 float or uint32 registers per frame). Each entry is its index followed by the value
        /// most significant byte first, the reverse of BitConverter's order. Replies are not
        /// checked. Both arrays must be non-null.
        /// </summary>
        public void Write_DeviceVariable(_VARIABLE[] int_vars, _VARIABLE[] float_vars)
        {
            List<byte> values = new List<byte>();
            //uint16 1-8
            //uint16 9-15
            if (int_vars.Length != 0)
            {
                int j = 0;
                for (int i = 0; i < int_vars.Length; i++)
                {
                    // The index goes first, so every int entry takes 3 bytes in the frame.
                    values.Add(int_vars[i].Index);
                    switch (int_vars[i].Type)
                    {
                        case "uint16":
                            UInt16 v1 = Convert.ToUInt16(int_vars[i].Data);
                            byte[] b1 = BitConverter.GetBytes(v1);
                            // Example: 0x1234 gives GetBytes {0x34, 0x12}, which is sent as 0x12,
                            // 0x34 to match the order ParseDeviceVariableData expects.
                            values.Add(b1[1]); values.Add(b1[0]);
                            break;
                        case "int16":
                            Int16 v2 = Convert.ToInt16(int_vars[i].Data);
                            byte[] b2 = BitConverter.GetBytes(v2);
                            values.Add(b2[1]); values.Add(b2[0]);
                            break;
                        // Types other than uint16/int16 are written as uint16; Convert throws if
                        // Data is negative or above 65535.
                        default:
                            UInt16 v = Convert.ToUInt16(int_vars[i].Data);
                            byte[] b = BitConverter.GetBytes(v);
                            values.Add(b[1]); values.Add(b[0]);
                            break;
                    }
                    j++;
                    // Sends the frame after the 9th entry and starts collecting the next one.
                    if (j > 8)
                    {
                        main.cmd_hart.Command_151_WRITE_INT_REGISTER(values.ToArray(), true);
                        j = 0;
                        values.Clear();
                    }
                }
                // After the loop, whatever has been collected since the last full frame is sent.
                if (values.Count > 0)
                    main.cmd_hart.Command_151_WRITE_INT_REGISTER(values.ToArray(), true);
            }

            //float 1-5
            //float 5-10
            if (float_vars.Length != 0)
            {
                values.Clear();
                int j = 0;
                for (int i = 0; i < float_vars.Length; i++)
                {
                    values.Add(float_vars[i].Index);
                    switch (float_vars[i].Type)
                    {
                        case "float":
                            float v = Convert.ToSingle(float_vars[i].Data);
                            byte[] b = BitConverter.GetBytes(v);
                            // Example: 1.0f gives {00, 00, 80, 3F} and is sent as 3F 80 00 00.
                            values.Add(b[3]); values.Add(b[2]); values.Add(b[1]); values.Add(b[0]);
                            break;
                        // The uint32 register travels in the float frame with the same 4-byte
                        // big-endian layout.
                        case "uint32":
                            uint v1 = Convert.ToUInt32(float_vars[i].Data);
                            byte[] b1 = BitConverter.GetBytes(v1);
                            values.Add(b1[3]); values.Add(b1[2]); values.Add(b1[1]); values.Add(b1[0]);
                            break;
                        default:
                            float v2 = Convert.ToSingle(float_vars[i].Data);
                            byte[] b2 = BitConverter.GetBytes(v2);
                            values.Add(b2[3]); values.Add(b2[2]); values.Add(b2[1]); values.Add(b2[0]);
                            break;
                    }
                    j++;
                    // Frames are sent after every 5th entry, matching the read batch size.
                    if (j > 4)
                    {
                        main.cmd_hart.Command_152_WRITE_FLOAT_REGISTER(values.ToArray(), true);
                        j = 0;
                        values.Clear();
                    }
                }

                // The remainder after the last full 5-entry frame goes out here.
                if (values.Count > 0)
                    main.cmd_hart.Command_152_WRITE_FLOAT_REGISTER(values.ToArray(), true);
            }
        }

        /// <summary>
        /// var_indx is a PV/SV/TV/QV slot; the device variable assigned to that slot decides
        /// whether the box shows flow or counter units. The slot's HART unit code then becomes the
        /// selection. For any other variable kind the previous DataSource stays in place.
        /// </summary>
        public void SetComboBoxUnit_List_HART(ComboBox comboBox, int var_indx)
        {
            // The cast reinterprets the assigned device-variable number as a _Device_VARS value.
            _Device_VARS var = (_Device_VARS)Get_DevVar_index(var_indx);
            switch (var)
            {
                case _Device_VARS.flow:
                    comboBox.DataSource = FlowUnit;
                    break;
                case _Device_VARS.counter:
                    comboBox.DataSource = CounterUnit;
                    break;
            }
            comboBox.SelectedValue = Get_DevVar_unitCode(var_indx);
        }
        //AlarmCode
        public int Get_AlarmCode_forComboBox()
        {
            // Maps the stored alarm code to its position in AlarmCode_list (0x00 to 0, 0x01 to 1,
            // 0xEF to 2); any other code shows as position 0.
            int code = 0;
            switch (generic_device_params.AlarmCode)
            {
                case 0x00:
                    code = 0;
                    break;
                case 0x01:
                    code = 1;
                    break;
                case 0xEF:
                    code = 2;
                    break;
            }
            return code;
        }
        /// <summary>
        /// Inverse of Get_AlarmCode_forComboBox; positions outside 0..2 leave AlarmCode unchanged.
        /// </summary>
        public void Set_AlarmCode_forHART(int code)
        {
            switch (code)
            {
                case 0:
                    generic_device_params.AlarmCode = 0x00;
                    break;
                case 1:
                    generic_device_params.AlarmCode = 0x01;
                    break;
                case 2:
                    generic_device_params.AlarmCode = 0xEF;
                    break;
            }
        }

        /// <summary>
        /// Linear lookup by register number; the enum value must equal the register index. It
        /// returns the shared table entry itself, or null when the register is not in the table.
        /// </summary>
        public _VARIABLE GetParameterVar(_Rot_Var var)
        {
            for (int i = 0; i < parameter_var.Length; i++)
            {
                if (parameter_var[i].Index == (byte)var)
                {
                    return parameter_var[i];
                }
            }
            // Null is returned when the register is outside the ranges built by CreateDeviceVar,
            // so callers must check before using the entry.
            return null;
        }
        /// <summary>
        /// Same lookup, returning the array position for code that indexes parameter_var directly;
        /// -1 when absent.
        /// </summary>
        public int GetParameterVar_arrayIndex(_Rot_Var var)
        {
            for (int i = 0; i < parameter_var.Length; i++)
            {
                if (parameter_var[i].Index == (byte)var)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Text form of the stored value; an unknown register yields an empty string rather than
        /// null.
        /// </summary>
        public string GetParameterVar_string(_Rot_Var var)
        {
            for (int i = 0; i < parameter_var.Length; i++)
            {
                if (parameter_var[i].Index == (byte)var)
                {
                    return parameter_var[i].Data.ToString();
                }
            }
            return "";
        }
        /// <summary>
        /// Convert handles whichever numeric type Data holds (UInt16, Int16, Int32 or float); an
        /// unknown register yields 0.
        /// </summary>
        public int GetParameterVar_int(_Rot_Var var)
        {
            for (int i = 0; i < parameter_var.Length; i++)
            {
                if (parameter_var[i].Index == (byte)var)
                {
                    return Convert.ToInt32(parameter_var[i].Data);
                }
            }
            return 0;
        }
        public float GetParameterVar_float(_Rot_Var var)
        {
            for (int i = 0; i < parameter_var.Length; i++)
            {
                if (parameter_var[i].Index == (byte)var)
                {
                    return Convert.ToSingle(parameter_var[i].Data);
                }
            }
            return 0;
        }

        /// <summary>
        /// Display names by variable kind: 0 flow, 1 volume, anything else both lists joined, flow
        /// first.
        /// </summary>
        public object[] GetUnitList(int index)
        {
            object[] units;
            switch (index)
            {
                case 0:
                    units = new object[] { "л/с", "л/мин", "л/ч", "м³/с", "м³/мин", "м³/ч" };
                    break;
                case 1:
                    units = new object[] { "л", "м³" };
                    break;
                default:
                    units = new object[] { "л/с", "л/мин", "л/ч", "м³/с", "м³/мин", "м³/ч", "л", "м³" };
                    break;
            }
            return units;
        }
        /// <summary>
        /// For index 0 it maps PV's HART unit code to its position in FlowUnit: 0x18 (24) gives 0,
        /// 0x11 (17) gives 1, 0x8A (138) gives 2, 0x1C (28) gives 3, 0x83 (131) gives 4, 0x13 (19)
        /// gives 5. Unknown codes and every other index return 0.
        /// </summary>
        public int Get_FlowUnit_ComboBox(int index)
        {
            int indx = 0;
            if (index == 0)
            {
                // Slot 0 (PV) is always used here, whatever device variable is assigned to it.
                switch (Get_DevVar_unitCode(0))
                {
                    case 0x11:
                        indx = 1; break;
                    case 0x13:
                        indx = 5; break;
                    case 0x18:
                        indx = 0; break;
                    case 0x1C:
                        indx = 3; break;
                    case 0x83:
                        indx = 4; break;
                    case 0x8A:
                        indx = 2; break;
                }
            }
            // Counter units have no mapping, so index 1 falls through to 0.
            if (index == 1)
            {

            }
            return indx;
        }
        /// <summary>
        /// Inverse of Get_FlowUnit_ComboBox: list position to HART code, e.g. 2 to 0x8A; positions
        /// outside 0..5 give 0.
        /// </summary>
        private byte Get_FlowUnit_HART(int indx)
        {
            byte code = 0;
            switch (indx)
            {
                case 1:
                    code = 0x11; break;
                case 5:
                    code = 0x13; break;
                case 0:
                    code = 0x18; break;
                case 3:
                    code = 0x1C; break;
                case 4:
                    code = 0x83; break;
                case 2:
                    code = 0x8A; break;
            }
            return code;
        }
        /// <summary>
        /// Only slots 0 (PV) and 1 (SV) have damping values; other indices are ignored.
        /// </summary>
        public void Set_DevVar_dempfing(int indx, float value)
        {
            switch (indx)
            {
                case 0: 
                    generic_device_params.PV_Dempfing = value; 
                    break;
                case 1: 
                    generic_device_params.SV_Dempfing = value; 
                    break;
            }
        }

        /// <summary>
        /// The device variable assigned to PV chooses the damping field: with the default PV_index
        /// 0 it returns PV_Dempfing, with 1 SV_Dempfing, and with any other assignment 0.
        /// </summary>
        public float Get_FlowDempfing()
        {
            float value = 0;
            // Get_DevVar_index(0) returns PV's assigned variable number, not a slot number.
            byte indx = Get_DevVar_index(0);
            switch (indx)
            {
                case 0: value = generic_device_params.PV_Dempfing; break;
                case 1: value = generic_device_params.SV_Dempfing; break;
            }
            return value;
        }
        public void Set_FlowDempfing(float value)
        {
            byte indx = Get_DevVar_index(0);
            switch (indx)
            {
                case 0: generic_device_params.PV_Dempfing = value; break;
                case 1: generic_device_params.SV_Dempfing = value; break;
            }
        }
        /// <summary>
        /// Slot-based counterpart of Set_DevVar_dempfing; slots other than 0 and 1 return 0.
        /// </summary>
        public float Get_DevVar_dempfing(int indx)
        {
            float value = 0;
            switch (indx)
            {
                case 0: value = generic_device_params.PV_Dempfing; break;
                case 1: value = generic_device_params.SV_Dempfing; break;
            }
            return value;
        }
        /// <summary>
        /// Slots 0..3 are PV, SV, TV and QV; the value is the device variable number assigned to
        /// that slot, and other slots are ignored.
        /// </summary>
        public void Set_DevVar_index(int indx, byte value)
        {
            switch (indx)
            {
                case 0: generic_device_params.PV_index = value; break;
                case 1: generic_device_params.SV_index = value; break;
                case 2: generic_device_params.TV_index = value; break;
                case 3: generic_device_params.QV_index = value; break;
            }
        }
        /// <summary>
        /// Slots outside 0..3 return 0, which is also a valid variable number, so callers cannot
        /// tell it from PV's assignment.
        /// </summary>
        public byte Get_DevVar_index(int indx)
        {
            byte value = 0;
            switch (indx)
            {
                case 0: value = generic_device_params.PV_index; break;
                case 1: value = generic_device_params.SV_index; break;
                case 2: value = generic_device_params.TV_index; break;
                case 3: value = generic_device_params.QV_index; break;
            }
            return value;
        }
        /// <summary>
        /// Stores a HART unit code for slot 0..3; codes are not validated against the unit lists.
        /// </summary>
        public void Set_DevVar_unitCode(int indx, byte value)
        {
            switch (indx)
            {
                case 0: generic_device_params.PV_unit_code = value; break;
                case 1: generic_device_params.SV_unit_code = value; break;
                case 2: generic_device_params.TV_unit_code = value; break;
                case 3: generic_device_params.QV_unit_code = value; break;
            }
        }
        /// <summary>
        /// Returns the slot's HART unit code, or 0 for an unknown slot.
        /// </summary>
        public byte Get_DevVar_unitCode(int indx)
        {
            byte value = 0;
            switch (indx)
            {
                case 0: value = generic_device_params.PV_unit_code; break;
                case 1: value = generic_device_params.SV_unit_code; break;
                case 2: value = generic_device_params.TV_unit_code; break;
                case 3: value = generic_device_params.QV_unit_code; break;
            }
            return value;
        }

        /// <summary>
        /// Scales a stored flow for display in the unit picked by index, which is cast to
        /// _HartUnits. Register default_unit equal to 1 multiplies by 1000 first. Example: 2.5 with
        /// default_unit 1 becomes 2500, which is returned unchanged for l_h and as 2.5 for m3_h.
        /// Unmatched units return 0.
        /// </summary>
        public float GetFlow(float flow_default, int index)
        {
            float value = 0;
            int default_unit = GetParameterVar_int(_Rot_Var.default_unit);
            // Any default_unit value other than 1 leaves the input unscaled.
            if (default_unit == 1) flow_default *= 1000;
            // The cast only lines up with the unit list if its positions equal the _HartUnits
            // values.
            switch ((_HartUnits)index)
            {
                case _HartUnits.l_s: value = flow_default / 3600; break;
                case _HartUnits.l_min: value = flow_default / 60; break;
                case _HartUnits.l_h: value = flow_default; break;
                case _HartUnits.m3_s: value = flow_default / 3600000; break;
                case _HartUnits.m3_min: value = flow_default / 60000; break;
                case _HartUnits.m3_h: value = flow_default / 1000; break;
                case _HartUnits.l: value = flow_default * 1000; break;
                case _HartUnits.m3: value = flow_default; break;
            }
            return value;
        }
        /// <summary>
        /// Index follows V_Unit_list: 0 (л) multiplies by 1000, so 0.75 becomes 750; 1 (м³) returns
        /// the value unchanged; any other index returns 0.
        /// </summary>
        public float GetVolume(float volume_default, int index)
        {
            float value = 0;
            switch (index)
            {
                case 0: value = volume_default * 1000; break;
                case 1: value = volume_default; break;
            }
            return value;
        }
    }
}
