using System;
using System.Windows.Forms;
using Xunit;

namespace RotameterTools.Tests
{
    public class SettingsTests : DeviceTest
    {
        public SettingsTests(Device device) : base(device)
        {
        }

        T Control<T>(string name)
        {
            return Device.Field<T>(device.Main.setting_form, name);
        }

        [Fact]
        public void Registers_edited_in_the_grid_are_written_and_read_back()
        {
            Device.Ui(() =>
            {
                device.EnsureConnected();
                Device.Handler(device.Main, "toolStripMenuItem_Settings_Click");
                _VARIABLE[] vars = device.Main.deviceData.parameter_var;
                // Grid rows are found by their register's position in parameter_var, and column 2
                // holds the value.
                int int_row = Array.FindIndex(vars, v => v.Index == 0x05);
                int float_row = Array.FindIndex(vars, v => v.Index == 0x1E);
                DataGridView grid = Control<DataGridView>("dataGridView_Registers");
                grid.Rows[int_row].Cells[2].Value = "1234";
                grid.Rows[float_row].Cells[2].Value = "1.5";
                Device.Handler(device.Main.setting_form, "button_WriteRegisters_Click");
                device.Wait();
                Assert.Contains("Запись данных ...OK", device.Terminal);

                // Forget the copy, then read the table from the device again.
                vars[int_row].Data = (ushort)0;
                vars[float_row].Data = 0f;
                // The grid can show 1234 and 1.5 again only if this read refills the cleared table
                // from the device.
                device.Main.deviceData.Read_Generic_Data_Device();
                device.Wait();
                Assert.Equal("1234", grid.Rows[int_row].Cells[2].Value.ToString());
                Assert.Equal("1.5", grid.Rows[float_row].Cells[2].Value.ToString());
            });
        }

        [Fact]
        public void Calibration_page_writes_the_range_sets_its_ends_and_takes_points()
        {
            Device.Ui(() =>
            {
                device.EnsureConnected();
                Device.Handler(device.Main, "toolStripMenuItem_Settings_Click");
                SettingForm screen = device.Main.setting_form;
                _GENERIC_DEVICE_DATA p = device.Main.deviceData.generic_device_params;
                Control<TextBox>("textBox_UpperRange").Text = "4000";
                Control<TextBox>("textBox_LowerRange").Text = "100";
                Device.Handler(screen, "button_WriteRange_Click");
                device.Wait();
                // Command 15 is called directly after both ends are cleared, so the values checked
                // come from the device.
                p.PV_UpperRange = p.PV_LowerRange = 0;
                device.Main.cmd_hart.Command_15_ReadDeviceInfo();
                Assert.Equal(4000f, p.PV_UpperRange);
                Assert.Equal(100f, p.PV_LowerRange);

                // The range ends become the present flow, 2500 l/h.
                Device.Handler(screen, "button_SetLowerRange_Click");
                device.Wait();
                // Setting the lower end moves only that end; the upper end stays at the 4000
                // written above.
                device.Main.cmd_hart.Command_15_ReadDeviceInfo();
                Assert.Equal(2500f, p.PV_LowerRange);
                Assert.Equal(4000f, p.PV_UpperRange);
                Device.Handler(screen, "button_SetUpperRange_Click");
                device.Wait();
                device.Main.cmd_hart.Command_15_ReadDeviceInfo();
                Assert.Equal(2500f, p.PV_UpperRange);

                // After point 3, the label reports the points taken and the terminal ends with the
                // report of internal program 91.
                Control<TextBox>("textBox_Point").Text = "3";
                Device.Handler(screen, "button_CalibrationDot_Click");
                device.Wait();
                Assert.Equal("Снятые точки: 3", Control<Label>("label_Dots").Text);
                Assert.EndsWith("Выполнение внутренней программы: 91\n...OK\n", device.Terminal);

                // With the port closed, running program 5 only reports no connection and starts no
                // job on the worker.
                device.Main.deviceData.ClosePort();
                Control<TextBox>("textBox_Program").Text = "5";
                Device.Handler(screen, "button_RunProgram_Click");
                Assert.Contains("Выполнение внутренней программы: 5. Нет подключения!", device.Terminal);
                Assert.False(device.Main.deviceData.device_background_worker.IsBusy);
            });
        }
    }
}
