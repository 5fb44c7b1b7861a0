using System;
using Xunit;

namespace RotameterTools.Tests
{
    /// <summary>
    /// The HART commands that no screen calls, through the program's own command wrappers.
    /// </summary>
    public class CommandTests : DeviceTest
    {
        public CommandTests(Device device) : base(device)
        {
        }

        /// <summary>
        /// Connects only if the port is closed, so whichever test runs first opens the connection
        /// and the rest reuse it. The body gets the form's command object and the DeviceData that
        /// the replies fill.
        /// </summary>
        void Run(Action<CommandHART, DeviceData> test)
        {
            Device.Ui(() =>
            {
                device.EnsureConnected();
                test(device.Main.cmd_hart, device.Main.deviceData);
            });
        }

        [Fact]
        public void Loop_current_is_fixed_released_and_trimmed()
        {
            Run((cmd, data) =>
            {
                // Command 40 echoes the fixed current, and 12.5 mA then comes back as Command 3's
                // loop current, so the output is held at the fixed value.
                Assert.Equal(12.5f, cmd.Command_40_Set_FIXED_CurrentLoop(12.5f));
                // The first byte of the additional status mirrors the device status: 0x08 fixed.
                Assert.Equal(0x08u, cmd.Command_48_Read_Additional_Device_Status(0) & 0x08);
                cmd.Command_3_ReadDynamicVar_and_Current();
                Assert.Equal(12.5f, data.generic_device_params.Current);
                // Fixing at 0 releases the loop, and the same status bit then reads 0.
                Assert.Equal(0f, cmd.Command_40_Set_FIXED_CurrentLoop(0));
                Assert.Equal(0u, cmd.Command_48_Read_Additional_Device_Status(0) & 0x08);
                Assert.Equal(4.02f, cmd.Command_45_Trim_LoopCurrent_Zero(4.02f));
                Assert.Equal(19.98f, cmd.Command_46_Trim_LoopCurrent_Gain(19.98f));
            });
        }

        [Fact]
        public void Reset_configuration_flag_clears_the_changed_bit()
        {
            Run((cmd, data) =>
            {
                // A trim sets bit 0x40 of the first status byte and Command 38 must clear it, so
                // the order is trim, check, reset, check.
                cmd.Command_45_Trim_LoopCurrent_Zero(4f);
                Assert.Equal(0x40u, cmd.Command_48_Read_Additional_Device_Status(0) & 0x40);
                cmd.Command_38_ResetConfigurationFlag();
                Assert.Equal(0u, cmd.Command_48_Read_Additional_Device_Status(0) & 0x40);
            });
        }

        [Fact]
        public void Assembly_number_written_is_read_back()
        {
            Run((cmd, data) =>
            {
                data.generic_device_params.AssemblyNumber = 654321;
                cmd.Command_19_Write_AssemblyNum();
                // Zeroing the local copy before Command 16 shows that 654321 came from the device
                // and not from the field just written.
                data.generic_device_params.AssemblyNumber = 0;
                cmd.Command_16_ReadAssemblyNum();
                Assert.Equal(654321u, data.generic_device_params.AssemblyNumber);
            });
        }

        [Fact]
        public void Dynamic_variable_assignments_written_are_read_back()
        {
            Run((cmd, data) =>
            {
                // Swaps the first two assignments to 1 and 0, then fills the copy with 9 so the
                // read has to restore them.
                data.Set_DevVar_index(0, 1);
                data.Set_DevVar_index(1, 0);
                cmd.Command_51_Write_Dynamic_Var_Assigments();
                data.Set_DevVar_index(0, 9);
                data.Set_DevVar_index(1, 9);
                cmd.Command_50_Read_Dynamic_Var_Assigments();
                Assert.Equal(1, data.Get_DevVar_index(0));
                Assert.Equal(0, data.Get_DevVar_index(1));
                // Puts back the 0,1 assignment, because other tests in this class read the dynamic
                // variables and may run after this one.
                data.Set_DevVar_index(0, 0);
                data.Set_DevVar_index(1, 1);
                cmd.Command_51_Write_Dynamic_Var_Assigments();
            });
        }

        [Fact]
        public void Device_variable_unit_and_damping_written_are_read_back()
        {
            Run((cmd, data) =>
            {
                // Commands 53 and 55 write the unit and the damping separately for device variable
                // 1, and Command 54 returns both in one reply.
                data.Set_DevVar_unitCode(1, 41);
                cmd.Command_53_Write_DEVICE_VAR_UNITS(1);
                data.Set_DevVar_dempfing(1, 3);
                cmd.Command_55_Write_DEVICE_VAR_DUMPING_VALUE(1);
                data.Set_DevVar_unitCode(1, 0);
                data.Set_DevVar_dempfing(1, 0);
                cmd.Command_54_ReadDeviceVarInfo(1);
                Assert.Equal(41, data.Get_DevVar_unitCode(1));
                Assert.Equal(3f, data.Get_DevVar_dempfing(1));
            });
        }

        [Fact]
        public void Primary_and_dynamic_variables_are_read()
        {
            Run((cmd, data) =>
            {
                cmd.Command_1_Read_PV();
                Assert.Equal(2500f, data.generic_device_params.PV_value);
                data.generic_device_params.SV_value = 0;
                cmd.Command_3_ReadDynamicVar_and_Current();
                Assert.Equal(12f, data.generic_device_params.Current);
                Assert.Equal(138, data.Get_DevVar_unitCode(0));
                Assert.True(data.generic_device_params.SV_value > 0);
            });
        }

        [Fact]
        public void Register_commands_write_and_read_int_and_float_registers()
        {
            Run((cmd, data) =>
            {
                _VARIABLE int_reg = Array.Find(data.parameter_var, v => v.Index == 0x07);
                _VARIABLE float_reg = Array.Find(data.parameter_var, v => v.Index == 0x20);
                // Each request is an index and then a big-endian value: 0x07 with 0x0102 for the
                // 16-bit register, and 0x20 with 0x40200000, the IEEE 754 single 2.5, for the
                // float register.
                cmd.Command_151_WRITE_INT_REGISTER(new byte[] { 0x07, 0x01, 0x02 });
                cmd.Command_152_WRITE_FLOAT_REGISTER(new byte[] { 0x20, 0x40, 0x20, 0x00, 0x00 });
                // The table entries found above are the objects the read replies fill, so clearing
                // them makes the assertions below depend on the reads.
                int_reg.Data = (ushort)0;
                float_reg.Data = 0f;
                cmd.Command_150_READ_INT_REGISTER(new byte[] { 0x07 });
                cmd.Command_153_READ_FLOAT_REGISTER(new byte[] { 0x20 });
                Assert.Equal((ushort)0x0102, int_reg.Data);
                Assert.Equal(2.5f, float_reg.Data);

                // With true, the overload returns the decoded entries in request order, including
                // one for index 0xFF whose value is asserted as 8.
                _VARIABLE[] back = cmd.Command_150_READ_INT_REGISTER(new byte[] { 0x07, 0xFF }, true);
                Assert.Equal(new[] { 0x07, 0xFF }, Array.ConvertAll(back, v => (int)v.Index));
                Assert.Equal(8f, back[1].Data);
                // The float overloads return the decoded values.
                Assert.Equal(2.5f, cmd.Command_152_WRITE_FLOAT_REGISTER(new byte[] { 0x20, 0x40, 0x20, 0x00, 0x00 }, true)[0].Data);
                Assert.Equal(2.5f, cmd.Command_153_READ_FLOAT_REGISTER(new byte[] { 0x20 }, true)[0].Data);
            });
        }

        [Fact]
        public void Internal_program_is_started_with_either_overload()
        {
            Run((cmd, data) =>
            {
                // This overload leaves its outcome in hart.isDone, while the overload taking true
                // returns the reply, whose data echoes the two request bytes.
                cmd.Command_162_Start_Internal_Programm(new byte[] { 7 });
                Assert.True(data.hart.isDone);
                _INPUT_DATA reply = cmd.Command_162_Start_Internal_Programm(new byte[] { 91, 2 }, true);
                Assert.True(reply.isDone);
                Assert.Equal(new byte[] { 91, 2 }, reply.InData);
            });
        }
    }
}
