using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RotameterTools.Tests
{
    public class ConnectionTests : DeviceTest
    {
        public ConnectionTests(Device device) : base(device)
        {
        }

        /// <summary>
        /// The Settings menu item is private on MainForm, so it is read by reflection, and its
        /// Enabled flag is the lock that connecting and disconnecting toggle.
        /// </summary>
        bool MenuUnlocked
        {
            get { return Device.Field<ToolStripMenuItem>(device.Main, "toolStripMenuItem_Settings").Enabled; }
        }

        void Disconnected()
        {
            if (device.Main.deviceData.hart.IsOpen) device.Main.deviceData.ClosePort();
        }

        [Fact]
        public void Connect_shows_the_device_and_unlocks_the_menu()
        {
            Device.Ui(() =>
            {
                Disconnected();
                device.Connect();
                ConnectForm screen = device.Main.connect_form;
                Assert.Contains("Чтение прибора ...OK", device.Terminal);
                Assert.Equal("3A", Device.Text(screen, "textBox_Manufacturer"));
                Assert.Equal("B2B", Device.Text(screen, "textBox_TypeDevice"));
                Assert.Equal("123456", Device.Text(screen, "textBox_AssemblyNumber"));
                Assert.Equal("1.2.3", Device.Text(screen, "textBox_SoftwareVers"));
                Assert.Equal("2", Device.Text(screen, "textBox_HardwareVers"));
                Assert.Equal("Есть", Device.Text(screen, "textBox_VersIndicator"));
                Assert.Equal("Есть", Device.Text(screen, "textBox_VersRele"));
                Assert.True(MenuUnlocked);
                // Both optional pages are present in the settings tabs, in line with the "Есть"
                // shown for indicator and relay.
                TabControl tabs = Device.Field<TabControl>(device.Main.setting_form, "tabControl1");
                Assert.Contains(Device.Field<TabPage>(device.Main.setting_form, "tabPage_Indication"), tabs.TabPages.Cast<TabPage>());
                Assert.Contains(Device.Field<TabPage>(device.Main.setting_form, "tabPage_Relay"), tabs.TabPages.Cast<TabPage>());
            });
        }

        [Fact]
        public void Connect_to_an_address_without_a_device_reports_it_not_found_and_closes_the_port()
        {
            Device.Ui(() =>
            {
                Disconnected();
                // No device answers at short address 5. The address is put back before the
                // assertions, so a failing check cannot leave later connects polling address 5.
                device.Main.deviceData.hart.HartSettings.ShortAddres = 5;
                device.Connect();
                device.Main.deviceData.hart.HartSettings.ShortAddres = 0;
                Assert.Contains("Чтение прибора: Прибор не найден!", device.Terminal);
                Assert.False(device.Main.deviceData.hart.IsOpen);
            });
        }

        [Fact]
        public void The_switch_disconnects_and_locks_the_menu()
        {
            Device.Ui(() =>
            {
                device.EnsureConnected();
                Device.Handler(device.Main.connect_form, "pictureBox1_Click");
                Assert.False(device.Main.deviceData.hart.IsOpen);
                Assert.False(MenuUnlocked);
            });
        }

        [Fact]
        public void Stop_cancels_a_search_and_closes_the_port()
        {
            Device.Ui(() =>
            {
                Disconnected();
                device.Main.deviceData.OpenPort(device.Port);
                // Search_Device starts the worker and returns, so the stop click lands while the
                // search is still running; Wait then pumps messages until the worker ends.
                device.Main.deviceData.Search_Device();
                device.Main.button_StopProcess.PerformClick();
                device.Wait();
                Assert.Contains("Чтение прибора: Отмена подключения!", device.Terminal);
                Assert.False(device.Main.deviceData.hart.IsOpen);
            });
        }

        [Fact]
        public void The_debug_item_logs_the_frames_of_a_connect()
        {
            // The log sits beside the program's assembly and is deleted first, so only this
            // connect's frames are checked. The file is read after Ui returns.
            string log = Path.Combine(Path.GetDirectoryName(typeof(HART_class).Assembly.Location), "debug_logs.txt");
            File.Delete(log);
            Device.Ui(() =>
            {
                Disconnected();
                ToolStripMenuItem debug = Device.Field<ToolStripMenuItem>(device.Main, "toolStripMenuItem_Debug");
                // The item is clicked once before and once after the connect whose frames the log
                // should hold.
                debug.PerformClick();
                device.Connect();
                debug.PerformClick();
            });
            string text = File.ReadAllText(log);
            // This is the Command 0 request: five FF preambles, delimiter 02, address 80, command
            // 00, byte count 00 and checksum 82, which is the XOR of 02 and 80. The reply starts
            // with delimiter 06.
            Assert.Contains("Output_data :[ FF FF FF FF FF 02 80 00 00 82 ]", text);
            Assert.Contains("Input_data :[ FF FF FF FF FF 06 80 00", text);
        }
    }
}
