using System;
using System.Windows.Forms;
using Xunit;

namespace RotameterTools.Tests
{
    public class DeviceReadTests : DeviceTest
    {
        public DeviceReadTests(Device device) : base(device)
        {
        }

        T Control<T>(string name)
        {
            return Device.Field<T>(device.Main.device_form, name);
        }

        [Fact]
        public void Read_shows_current_percent_flow_and_counter_with_units()
        {
            Device.Ui(() =>
            {
                device.EnsureConnected();
                // The menu handler shows the device screen, whose fields the read then fills.
                Device.Handler(device.Main, "toolStripMenuItem_Device_Click");
                device.Main.deviceData.ReadDeviceVars_for_DeviceForm();
                device.Wait();
                Assert.Equal("12.000 мА", Control<TextBox>("textBox_Current").Text);
                Assert.Equal("50.00 %", Control<TextBox>("textBox_Percent").Text);
                Assert.Equal("2500.000 л/ч", Control<TextBox>("textBox_Flow").Text);
                // The counter has no fixed value, so the test checks only its unit and that it is
                // not zero.
                Assert.EndsWith(" м³", Control<TextBox>("textBox_Counter").Text);
                Assert.NotEqual("0.000 м³", Control<TextBox>("textBox_Counter").Text);
            });
        }

    }

    /// <summary>
    /// Apart from the read, whose values the written PV unit would change.
    /// </summary>
    public class DeviceWriteTests : DeviceTest
    {
        public DeviceWriteTests(Device device) : base(device)
        {
        }

        T Control<T>(string name)
        {
            return Device.Field<T>(device.Main.device_form, name);
        }

        [Fact]
        public void Write_sends_the_fields_and_a_new_read_returns_them()
        {
            Device.Ui(() =>
            {
                device.EnsureConnected();
                Device.Handler(device.Main, "toolStripMenuItem_Device_Click");
                Control<TextBox>("textBox_Tag").Text = "FT1";
                Control<TextBox>("textBox_Descriptor").Text = "LINE 2";
                Control<DateTimePicker>("dateTimePicker_Date").Value = new DateTime(2025, 3, 14);
                Control<TextBox>("textBox_Message").Text = "CHECK FLOW";
                Control<TextBox>("textBox_LongTag").Text = "Line A rotameter";
                // The PV unit and the current mode are chosen by byte value, and the alarm code by
                // position 2.
                Control<ComboBox>("comboBox_PVUnit").SelectedValue = (byte)19;
                Control<TextBox>("textBox_Damping").Text = "2.5";
                Control<ComboBox>("comboBox_AlarmCode").SelectedIndex = 2;
                Control<ComboBox>("comboBox_CurrentMode").SelectedValue = (byte)0;
                Device.Handler(device.Main.device_form, "button_Write_Click");
                device.Wait();
                Assert.Contains("Запись данных ...OK", device.Terminal);

                // A fresh read fills the screen again from the device, so every assertion below
                // reflects what the device stored.
                device.Main.deviceData.Read_Generic_Data_Device();
                device.Wait();
                // Packed ASCII fills a tag, descriptor or message with spaces.
                Assert.Equal("FT1     ", Control<TextBox>("textBox_Tag").Text);
                Assert.Equal("LINE 2".PadRight(16), Control<TextBox>("textBox_Descriptor").Text);
                // Only the date part is compared.
                Assert.Equal(new DateTime(2025, 3, 14), Control<DateTimePicker>("dateTimePicker_Date").Value.Date);
                Assert.Equal("CHECK FLOW".PadRight(32), Control<TextBox>("textBox_Message").Text);
                Assert.Equal("Line A rotameter".PadRight(32), Control<TextBox>("textBox_LongTag").Text);
                // The unit, alarm and mode read back as the display texts for the value or
                // position chosen above.
                Assert.Equal("м³/ч", Control<ComboBox>("comboBox_PVUnit").Text);
                Assert.Equal("2.5", Control<TextBox>("textBox_Damping").Text);
                Assert.Equal("Hold", Control<ComboBox>("comboBox_AlarmCode").Text);
                Assert.Equal("выкл", Control<ComboBox>("comboBox_CurrentMode").Text);
            });
        }
    }

    public class PeriodicReadingTests : DeviceTest
    {
        public PeriodicReadingTests(Device device) : base(device)
        {
        }

        [Fact]
        public void Periodic_reading_polls_at_the_connection_period_and_stops_when_a_poll_fails()
        {
            Device.Ui(() =>
            {
                device.EnsureConnected();
                Device.Handler(device.Main, "toolStripMenuItem_Device_Click");
                // The Leave handler is what takes the entry, so 0.5 s becomes a 500 ms timer
                // interval.
                Device.Field<TextBox>(device.Main.connect_form, "textBox_ResendTime").Text = "0.5";
                Device.Handler(device.Main.connect_form, "textBox_ResendTime_Leave");
                DeviceForm screen = device.Main.device_form;
                screen.checkBox_ReadingDevice.Checked = true;
                Assert.True(screen.timer_Reading.Enabled);
                Assert.Equal(500, screen.timer_Reading.Interval);
                Device.PumpUntil(() => device.Terminal.Contains("Чтение данных ...OK"), 10);
                Assert.Equal("12.000 мА", Device.Text(screen, "textBox_Current"));

                device.EndStandIn();
                Device.PumpUntil(() => !screen.checkBox_ReadingDevice.Checked, 15);
                Assert.Contains("Чтение данных: Нет соединения!", device.Terminal);
                Assert.False(screen.timer_Reading.Enabled);
            });
        }
    }
}
