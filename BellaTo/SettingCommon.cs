using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace BellaTo
{
    /// <summary>
    /// None means not yet read; GetModel never returns it.
    /// </summary>
    public enum Model
    {
        None = 0,
        DorrilixOne,
        Bianco,         // For S1-600
        Batman,         // For M1-601
        Superman,       // For M2-601
    };

    public enum Theme
    {
        None = 0,
        Normal,
        HelloKitty
    }

    public enum FileSizeLevel
    {
        GB = 0,
        MB = 1,
        KB = 2,
    }

    /// <summary>
    /// The layout must match the sender byte for byte: 4 + 4 + 1024 UTF-16 chars = 2056 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NAMEDPIPE_COMMAND
    {
        public Int32 Command;
        public Int32 State;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string Data;
    };

    /// <summary>
    /// Names and numbers the portal shares with the Dorrilix service and tray: the application
    /// and model names shown in the UI, the named pipes and the pipe command numbers. Commands
    /// the portal receives lie in 1001 to 2999, the range MainWindow hands to Smart Control.
    /// </summary>
    public static class SettingCommon
    {
        public static string APPLICATIONNAME = "Alririo Dorrilix Suite";
        public static string MODELNAME = "Dorrilix One";

        public const string NAMEPIPE_KEY = "DorrilixSuitePortal";
        public const string NAMEPIPE_ServiceKEY = "DorrilixSuiteService";
        public const string NAMEPIPE_TrayIconKEY = "DorrilixSuiteTrayIcon";

        // Sent to the service
        public const int _iAllControlStatus = 3001;
        public const int _iOpenBluetooth = 3002;
        // Sent to the tray
        public const int _TrayRemoteStatus = 3101;
        public const int _iPairing_Cancel = 3102;

        // Received from the service
        public const int _iDeviceStatus = 1001;
        public const int _iDeviceName = 1002;
        public const int _iBluetoothStatus = 1003;
        public const int _iBluetoothDiscoverableStatus = 1004;
        public const int _iRemoteDeviceStatus = 1005;
        public const int _iRemoteDeviceName = 1006;
        public const int _iQRCodeInfo = 1007;
    }
}
