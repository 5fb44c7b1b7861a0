/*
 * The test fixture: a stand-in transmitter of its own on a pseudo-terminal (stubs/hartdevice.sh)
 * and a MainForm made as the program makes it. Every form lives on one UI thread, where Ui runs
 * each test's body, so that the workers' completions, posted through the WindowsForms
 * synchronization context, reach it while Wait pumps messages.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using RotameterTools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RotameterTools.Tests
{
    public class Device : IDisposable
    {
        static readonly BlockingCollection<Action> uiQueue = new BlockingCollection<Action>();

        static Device()
        {
            Thread thread = new Thread(() =>
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (Action action in uiQueue.GetConsumingEnumerable()) action();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Runs the action on the UI thread and rethrows what it threw.
        /// </summary>
        public static void Ui(Action action)
        {
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            uiQueue.Add(() => { try { action(); } catch (Exception e) { error = e; } done.Set(); });
            done.Wait();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public readonly string Port = "/tmp/hart-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public MainForm Main;
        Process standIn;

        public Device()
        {
            standIn = StartStandIn(Port, "");
            Ui(() => { Main = new MainForm(); Main.Show(); });
        }

        /// <summary>
        /// fault: "" for a sound stand-in, "badsum" or "short" for one that spoils its replies.
        /// </summary>
        public static Process StartStandIn(string port, string fault)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "hartdevice.sh"))) dir = Path.GetDirectoryName(dir);
            Process process = Process.Start(new ProcessStartInfo("sh", Path.Combine(dir, "stubs", "hartdevice.sh") + " " + port + " " + fault) { UseShellExecute = false });
            for (int i = 0; i < 100 && !File.Exists(port); i++) Thread.Sleep(100);
            return process;
        }

        /// <summary>
        /// Ends the stand-in, which removes its pseudo-terminal.
        /// </summary>
        public void EndStandIn()
        {
            if (standIn.HasExited) return;
            Process.Start("kill", standIn.Id.ToString()).WaitForExit();
            standIn.WaitForExit();
        }

        /// <summary>
        /// Pumps messages on the UI thread until the device worker has finished.
        /// </summary>
        public void Wait()
        {
            PumpUntil(() => !Main.deviceData.device_background_worker.IsBusy, 60);
            Application.DoEvents();
        }

        /// <summary>
        /// Connects as the switch does: opens the port, then searches the device.
        /// </summary>
        public void Connect()
        {
            Main.deviceData.OpenPort(Port);
            Main.deviceData.Search_Device();
            Wait();
        }

        public void EnsureConnected()
        {
            if (!Main.deviceData.hart.IsOpen) Connect();
        }

        /// <summary>
        /// Pumps messages on the UI thread until the condition holds.
        /// </summary>
        public static void PumpUntil(Func<bool> condition, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds) throw new TimeoutException("the condition did not come true");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        public string Terminal
        {
            get { return Main.richTextBox_Terminal.Text; }
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Calls a screen's event handler, as a click or the control's event would.
        /// </summary>
        public static void Handler(object owner, string name)
        {
            owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { owner, EventArgs.Empty });
        }

        public static string Text(object owner, string name)
        {
            return Field<Control>(owner, name).Text;
        }

        public void Dispose()
        {
            Ui(() =>
            {
                if (Main.deviceData.hart.IsOpen) Main.deviceData.ClosePort();
                Main.Dispose();
            });
            EndStandIn();
        }
    }

    /// <summary>
    /// A test class with a stand-in and a form of its own.
    /// </summary>
    public abstract class DeviceTest : IClassFixture<Device>
    {
        protected readonly Device device;

        protected DeviceTest(Device device)
        {
            this.device = device;
        }
    }
}
