/*
 * Drives the Start screen, Metro app, eject and device notification helpers of CommUtils and
 * DeviceChangeNotification through a shell state file named by WIN_SHELL_STATE. Before a call,
 * State writes space-separated key=value pairs into the file, one per line; afterwards Read looks
 * a key up to see what the call changed. Device changes are tested by calling HwndHandler directly
 * with broadcast structures built in unmanaged memory and device names stored under HKLM.
 */
using CommTools;
using Microsoft.Win32;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace Tests
{
    /// <summary>The Start screen, ejection, device notifications and SwitchToDesktop through the user32, kernel32 and ole32 stand-ins.</summary>
    public class ShellTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder and state
        /// file.
        /// </summary>
        readonly TempDir _dir = new TempDir();
        readonly string _state;

        public ShellTests()
        {
            _state = _dir.File("shell.txt");
            // Set in the constructor so the variable names this test's file before any call reads
            // the shell state.
            Environment.SetEnvironmentVariable("WIN_SHELL_STATE", _state);
        }

        public void Dispose()
        {
            // Cleared before the folder is deleted, so later code does not find a path to a file
            // that no longer exists.
            Environment.SetEnvironmentVariable("WIN_SHELL_STATE", null);
            _dir.Dispose();
        }

        /// <summary>
        /// Turns "start=1 app=0" into two lines, so no value can contain a space.
        /// </summary>
        void State(string lines) => File.WriteAllText(_state, lines.Replace(' ', '\n') + "\n");

        string Read(string key)
        {
            foreach (string line in File.ReadAllLines(_state))
                if (line.StartsWith(key + "=")) return line.Substring(key.Length + 1);
            return null;
        }

        [Theory]
        [InlineData("start=1", "StartMenu")]
        [InlineData("app=1", "MetroApp")]
        [InlineData("start=0", "Desktop")]
        public void SwitchToDesktopReportsTheModeAndLeavesTheDesktop(string state, string mode)
        {
            State(state);
            // SwitchToDesktop.exe sits next to the test assembly and runs under mono. It prints
            // the mode it found, and in all three cases IsMetroUI is false afterwards.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SwitchToDesktop.exe");
            Assert.Equal(0, CommUtils.RunProcess("mono", out string output, out string error, "\"" + exe + "\""));
            Assert.Equal("[INFO] Current mode is " + mode + ".", output.Trim());
            Assert.Equal("", error);
            Assert.False(CommUtils.IsMetroUI());
        }

        [Fact]
        public void StartScreenAndAppAreRead()
        {
            State("start=1 app=0");
            // IsMetroUI is true when either the Start screen or a Metro app is showing, as the two
            // halves of this test show.
            Assert.True(CommUtils.IsStartMenu());
            Assert.False(CommUtils.IsMetroAppFromMonitor((IntPtr)1));
            Assert.True(CommUtils.IsMetroUI());
            State("start=0 app=1");
            Assert.False(CommUtils.IsStartMenu());
            Assert.True(CommUtils.IsMetroAppFromWindow(IntPtr.Zero));
            Assert.True(CommUtils.IsMetroUI());
        }

        [Fact]
        public void SwitchesNeedTheTaskbarAndLeaveTheDesktopAsItIs()
        {
            State("start=1");
            // Toggling from the Start screen sets start to 0. SwitchToDesktop then returns true
            // without changing anything.
            Assert.True(CommUtils.SwitchBetweenDesktopAndStartMenu());
            Assert.Equal("0", Read("start"));
            Assert.True(CommUtils.SwitchToDesktop());     // on the desktop already: nothing is switched
            Assert.Equal("0", Read("start"));

            // shell=0 leaves no taskbar, so every switch returns false, and start and app keep
            // their values.
            State("shell=0 start=1 app=1");
            Assert.False(CommUtils.SwitchBetweenDesktopAndStartMenu());
            Assert.False(CommUtils.SwitchToDesktopFromMetroApp());
            Assert.False(CommUtils.SwitchToDesktop());
            Assert.Equal("1", Read("start"));
            Assert.Equal("1", Read("app"));
        }

        [Fact]
        public void EjectMediaEjectsAnOpenableDrive()
        {
            State("drives=DE");
            // Ejections are recorded in call order, giving "ED"; a letter that is not listed under
            // drives throws IOException.
            CommUtils.EjectMedia('E');
            CommUtils.EjectMedia('D');
            Assert.Equal("ED", Read("ejected"));
            Assert.Throws<IOException>(() => CommUtils.EjectMedia('Q'));
        }

        [Fact]
        public void NotificationsNeedAWindowAndAreRegisteredOncePerClass()
        {
            Guid usb = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED"), disk = new Guid("53F56307-B6BF-11D0-94F2-00A0C91EFB8B");
            // A notification built without a window handle cannot register or unregister, and
            // throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new DeviceChangeNotification().RegisterDeviceNotification(usb));
            Assert.Throws<InvalidOperationException>(() => new DeviceChangeNotification().UnregisterDeviceNotification());

            var notification = new DeviceChangeNotification((IntPtr)0x1234);
            notification.RegisterDeviceNotification(usb);
            notification.RegisterDeviceNotification(disk);
            // Registering the same class GUID twice throws ArgumentException, while a second,
            // different class is accepted.
            Assert.Throws<ArgumentException>(() => notification.RegisterDeviceNotification(usb));
            notification.UnregisterDeviceNotification(usb);
            // Unregistering a class that is already unregistered does not throw, and the class can
            // be registered again afterwards; disposing twice does not throw either.
            notification.UnregisterDeviceNotification(usb);
            notification.RegisterDeviceNotification(usb);
            notification.Dispose();
            notification.Dispose();
        }

        const string EnumKey = @"SYSTEM\CurrentControlSet\Enum\USB\VID_1234&PID_5678";

        static IntPtr Broadcast(string name)
        {
            var dbi = new DevBroadcastDeviceInterface { DeviceType = 5, ClassGuid = Guid.Empty, Name = name };
            // Size is taken from the marshalled layout before the copy is made, so the size field
            // inside the copy matches.
            dbi.Size = Marshal.SizeOf(dbi);
            IntPtr memory = Marshal.AllocHGlobal(dbi.Size);
            Marshal.StructureToPtr(dbi, memory, false);
            return memory;
        }

        [Fact]
        public void DeviceChangesRaiseEventsWithTheRegistryName()
        {
            var notification = new DeviceChangeNotification((IntPtr)0x1234);
            string arrived = null, removed = null;
            notification.DeviceArrived += (s, e) => arrived = e.DeviceName;
            notification.DeviceRemoved += (s, e) => removed = e.DeviceName;
            // The name's '#'-separated parts (USB, VID_1234&PID_5678, ONE) lead to the key
            // EnumKey\ONE created below, which is where the event's DeviceName comes from.
            IntPtr one = Broadcast(@"\\?\USB#VID_1234&PID_5678#ONE#{a5dcbf10-6530-11d2-901f-00c04fb951ed}");
            IntPtr two = Broadcast(@"\\?\USB#VID_1234&PID_5678#TWO#{a5dcbf10-6530-11d2-901f-00c04fb951ed}");
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(EnumKey + @"\ONE"))
                {
                    // ONE has a FriendlyName, which is used instead of its DeviceDesc. TWO has
                    // only a DeviceDesc, and the text after its ';' becomes the name.
                    key.SetValue("FriendlyName", "Stick One");
                    key.SetValue("DeviceDesc", "@usb.inf,%desc%;Ignored");
                }
                using (var key = Registry.LocalMachine.CreateSubKey(EnumKey + @"\TWO"))
                    key.SetValue("DeviceDesc", "@usb.inf,%desc%;USB Mass Storage");

                bool handled = true;
                // HwndHandler returns IntPtr.Zero and sets handled to false, even when it raised
                // an event.
                Assert.Equal(IntPtr.Zero, notification.HwndHandler(IntPtr.Zero, 0x0219, (IntPtr)0x8000, one, ref handled));
                Assert.False(handled);
                Assert.Equal("Stick One", arrived);
                // wParam 0x8000 raised DeviceArrived above, and 0x8004 raises DeviceRemoved.
                notification.HwndHandler(IntPtr.Zero, 0x0219, (IntPtr)0x8004, two, ref handled);
                Assert.Equal("USB Mass Storage", removed);

                arrived = removed = null;
                // A different wParam, a different message and a broadcast that is not a device
                // interface all leave both events unraised.
                notification.HwndHandler(IntPtr.Zero, 0x0219, (IntPtr)0x0007, one, ref handled);
                notification.HwndHandler(IntPtr.Zero, 0x0200, (IntPtr)0x8000, one, ref handled);
                Marshal.WriteInt32(one, 4, 2);   // a volume's broadcast carries no device interface
                notification.HwndHandler(IntPtr.Zero, 0x0219, (IntPtr)0x8000, one, ref handled);
                Assert.Null(arrived);
                Assert.Null(removed);

                Registry.LocalMachine.DeleteSubKeyTree(EnumKey + @"\TWO");
                // Once TWO's key is deleted, the arrival still fires but with an empty name. A
                // name with too few '#' parts also gives an empty name.
                notification.HwndHandler(IntPtr.Zero, 0x0219, (IntPtr)0x8000, two, ref handled);
                Assert.Equal("", arrived);
                Assert.Equal("", DeviceChangeNotification.GetDeviceName(new DevBroadcastDeviceInterface { Name = "short#name" }));
            }
            finally
            {
                // Removes the whole USB enum tree the test created, without throwing if it is
                // already gone, and frees both broadcasts even when an assertion failed.
                Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Enum\USB", false);
                Marshal.FreeHGlobal(one);
                Marshal.FreeHGlobal(two);
            }
        }
    }
}
