using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RotameterTools.Tests
{
    public class ConnectionTests : IClassFixture<Device>
    {
        readonly Device device;

        public ConnectionTests(Device device)
        {
            this.device = device;
        }

        [Fact]
        public void Connect_shows_the_device_and_unlocks_the_menu()
        {
            Device.Ui(() =>
            {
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
                Assert.True(Device.Field<ToolStripMenuItem>(device.Main, "toolStripMenuItem_Device").Enabled);
                Assert.True(Device.Field<ToolStripMenuItem>(device.Main, "toolStripMenuItem_ReRead").Enabled);
                TabControl tabs = Device.Field<TabControl>(device.Main.setting_form, "tabControl1");
                Assert.Contains(Device.Field<TabPage>(device.Main.setting_form, "tabPage_Indication"), tabs.TabPages.Cast<TabPage>());
                Assert.Contains(Device.Field<TabPage>(device.Main.setting_form, "tabPage_Relay"), tabs.TabPages.Cast<TabPage>());
            });
        }
    }
}
