using System;
using System.Diagnostics;
using System.Windows.Forms;
using Xunit;

namespace RotameterTools.Tests
{
    /// <summary>
    /// The rules the jobs rest on: packed strings, reply checks, register parsing, the combo
    /// mappings and the polling period entry.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void Packed_strings_round_trip_and_pad_with_spaces()
        {
            HART_class hart = new HART_class();
            // "A" is 6-bit code 1, so four of them make 24 bits, 000001 four times, which split
            // into 0x04 0x10 0x41. Shorter text is padded to a multiple of four characters.
            Assert.Equal(new byte[] { 0x04, 0x10, 0x41 }, hart.CodingString("AAAA"));
            Assert.Equal("FT1 ", hart.DecodeString(hart.CodingString("FT1")));
            Assert.Equal("A   ", hart.DecodeString(hart.CodingString("A")));
            Assert.Equal("ABCDE   ", hart.DecodeString(hart.CodingString("ABCDE")));
            // Bytes beyond a multiple of three are dropped; fewer than three give "".
            Assert.Equal("AAAA", hart.DecodeString(new byte[] { 0x04, 0x10, 0x41, 0x04 }));
            Assert.Equal("", hart.DecodeString(new byte[] { 0x04, 0x10 }));
        }

        [Theory]
        [InlineData("badsum")]
        [InlineData("short")]
        public void A_reply_with_a_wrong_checksum_or_too_few_bytes_is_not_done(string fault)
        {
            string port = "/tmp/hart-" + fault + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Process standIn = Device.StartStandIn(port, fault);
            HART_class hart = new HART_class();
            hart.OpenPort(port);
            _INPUT_DATA reply = hart.ReadWait(0, new byte[0], false);
            hart.ClosePort();
            Process.Start("kill", standIn.Id.ToString()).WaitForExit();
            Assert.False(reply.isDone);
            Assert.False(hart.isDone);
            // The report holds the received frame, so the reply did arrive and was rejected by its
            // check.
            Assert.StartsWith("RX: [ FF FF FF FF FF 06 80 00", hart.ReportString);
        }

        [Fact]
        public void A_request_on_a_port_that_is_not_open_returns_the_failed_reply()
        {
            _INPUT_DATA reply = new HART_class().ReadWait(0, new byte[0], false);
            Assert.False(reply.isDone);
            Assert.Equal(128, reply.Status2);
        }

        [Fact]
        public void Register_replies_fill_the_table_by_type_and_skip_unknown_registers()
        {
            DeviceData data = new DeviceData(null);
            Func<byte, object> value = index => Array.Find(data.parameter_var, v => v.Index == index).Data;
            // Command 150 replies are 3-byte entries: an index, then a big-endian 16-bit value.
            // The entry at 0xFE is not in the table; it is skipped, and the entries after it are
            // still read.
            data.ParseDeviceVariableData(new _INPUT_DATA { CMD = 150, InData = new byte[] { 0x05, 0x12, 0x34, 0xFE, 0xF0, 0xF0, 0x06, 0x00, 0x07 } });
            Assert.Equal((ushort)0x1234, value(0x05));
            Assert.Equal((ushort)7, value(0x06));
            // Command 153 entries are 5 bytes. 0x3F800000 at 0x1E is the IEEE 754 single 1.0,
            // while 0x1D keeps its four bytes as the integer 0x30002123.
            data.ParseDeviceVariableData(new _INPUT_DATA { CMD = 153, InData = new byte[] { 0x1E, 0x3F, 0x80, 0x00, 0x00, 0x1D, 0x30, 0x00, 0x21, 0x23 } });
            Assert.Equal(1f, value(0x1E));
            Assert.Equal(0x30002123, value(0x1D));
            // A 16-bit reply does not touch the 32-bit register.
            data.ParseDeviceVariableData(new _INPUT_DATA { CMD = 151, InData = new byte[] { 0x1D, 0x00, 0x01 } });
            Assert.Equal(0x30002123, value(0x1D));
        }

        [Fact]
        public void A_stored_flow_in_l_h_is_divided_down_to_smaller_units()
        {
            DeviceData data = new DeviceData(null);
            // default_unit 1 takes 3.6 as 3600 l/h.
            data.ParseDeviceVariableData(new _INPUT_DATA { CMD = 150, InData = new byte[] { 0x01, 0x00, 0x01 } });
            // The third argument is the number of decimal places compared. 3600 l/h divided by
            // 3600, 60, 3600000 and 60000 gives 1 l/s, 60 l/min, 0.001 m³/s and 0.06 m³/min;
            // divided by 1000 it gives 3.6 m³/h.
            Assert.Equal(1, data.GetFlow(3.6f, (int)_HartUnits.l_s), 4);
            Assert.Equal(60, data.GetFlow(3.6f, (int)_HartUnits.l_min), 3);
            Assert.Equal(0.001, data.GetFlow(3.6f, (int)_HartUnits.m3_s), 6);
            Assert.Equal(0.06, data.GetFlow(3.6f, (int)_HartUnits.m3_min), 5);
            Assert.Equal(3.6, data.GetFlow(3.6f, (int)_HartUnits.m3_h), 4);
        }

        [Fact]
        public void Alarm_codes_and_flow_units_map_to_combo_positions()
        {
            DeviceData data = new DeviceData(null);
            data.generic_device_params.AlarmCode = 0xEF;
            // Code 0xEF maps to position 2, while 0x55 gives position 0.
            Assert.Equal(2, data.Get_AlarmCode_forComboBox());
            data.generic_device_params.AlarmCode = 0x55;
            Assert.Equal(0, data.Get_AlarmCode_forComboBox());
            data.Set_AlarmCode_forHART(1);
            Assert.Equal(0x01, data.generic_device_params.AlarmCode);
            // Position 7 leaves the code at the 0x01 that position 1 set.
            data.Set_AlarmCode_forHART(7);
            Assert.Equal(0x01, data.generic_device_params.AlarmCode);

            data.Set_DevVar_unitCode(0, 0x13);
            // Unit code 0x13 on variable 0 is position 5. Variable 1, never set here, and the code
            // 0x55 both give 0.
            Assert.Equal(5, data.Get_FlowUnit_ComboBox(0));
            Assert.Equal(0, data.Get_FlowUnit_ComboBox(1));
            data.Set_DevVar_unitCode(0, 0x55);
            Assert.Equal(0, data.Get_FlowUnit_ComboBox(0));
        }

        [Fact]
        public void Polling_period_is_taken_in_seconds_and_a_bad_entry_restores_the_last()
        {
            Device.Ui(() =>
            {
                // This form is made and disposed here rather than taken from a fixture, and it
                // starts from the default period of 3000 ms.
                MainForm main = new MainForm();
                main.Show();
                ConnectForm screen = main.connect_form;
                TextBox period = Device.Field<TextBox>(screen, "textBox_ResendTime");
                Assert.Equal(3000, screen.UpdateTimeOut);
                period.Text = "2.5";
                Device.Handler(screen, "textBox_ResendTime_Leave");
                Assert.Equal(2500, screen.UpdateTimeOut);
                // A non-number, 0.0001 and an empty entry are each refused, and the period stays
                // at 2500 ms.
                foreach (string bad in new[] { "abc", "0.0001", "" })
                {
                    period.Text = bad;
                    Device.Handler(screen, "textBox_ResendTime_Leave");
                    Assert.Equal("2", period.Text);
                    Assert.Equal(2500, screen.UpdateTimeOut);
                }
                main.Dispose();
            });
        }
    }
}
