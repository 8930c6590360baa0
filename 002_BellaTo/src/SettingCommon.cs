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
}
