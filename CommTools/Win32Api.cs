/*
 * Declares the Win32 imports, message ids and the device-interface broadcast structure used to
 * open and control devices, find windows and send them messages, register for device-change
 * notifications, and ask the start-screen COM interface what is visible. The caller owns every
 * handle returned: CreateFile handles go back through CloseHandle, and notification handles go
 * back through UnregisterDeviceNotification.
 */
using System;
using System.Runtime.InteropServices;

namespace CommTools
{
    /// <summary>
    /// DEV_BROADCAST_DEVICEINTERFACE: the filter RegisterDeviceNotification takes and the data
    /// WM_DEVICECHANGE carries for a device interface.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DevBroadcastDeviceInterface
    {
        /// <summary>
        /// Must hold Marshal.SizeOf of this struct before it is passed as a filter, because Windows
        /// reads the structure's length from this field.
        /// </summary>
        public int Size;
        public int DeviceType;
        public int Reserved;
        public Guid ClassGuid;
        /// <summary>
        /// ByValTStr with CharSet.Unicode marshals Name inline as a fixed 255-character UTF-16
        /// buffer, which keeps the struct size constant; longer names are cut off.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string Name;
    }

    // Win32Api: CommUtils 与 DeviceChangeNotification 使用的 Windows API
    public static class Win32Api
    {
        public const int WM_COMMAND = 0x0111;
        public const int WM_SYSCOMMAND = 0x0112;

        public enum HRESULT : int
        {
            S_OK = 0
        }

        public enum MONITOR_APP_VISIBILITY
        {
            MAV_UNKNOWN = 0,
            MAV_NO_APP_VISIBLE = 1,
            MAV_APP_VISIBLE = 2
        }

        // Start screen 的 COM 接口, 方法按 vtable 顺序排列
        [ComImport, Guid("2246EA2D-CAEA-4444-A3C4-6DE827E44313"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IAppVisibility
        {
            /// <summary>
            /// With PreserveSig, a failure comes back as the returned HRESULT instead of an
            /// exception, so the out value is meaningful only when S_OK is returned.
            /// </summary>
            [PreserveSig]
            HRESULT GetAppVisibilityOnMonitor([In] IntPtr hMonitor, [Out] out MONITOR_APP_VISIBILITY pMode);

            [PreserveSig]
            HRESULT IsLauncherVisible([Out, MarshalAs(UnmanagedType.Bool)] out bool pfVisible);
        }

        /// <summary>
        /// On failure this returns INVALID_HANDLE_VALUE (-1), not zero; SetLastError lets
        /// Marshal.GetLastWin32Error read the cause.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize, IntPtr lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        /// <summary>
        /// Returns IntPtr.Zero on failure.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "RegisterDeviceNotificationW", SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr notificationFilter, uint flags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterDeviceNotification(IntPtr handle);
    }
}
