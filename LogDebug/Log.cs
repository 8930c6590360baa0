/*
 * Log wraps a native logging library: each public method forwards to an exported C function, and
 * all log level, path and size settings live on the native side, since this class keeps no fields.
 * The lowercase methods send a message at one level, and their exception overloads append the
 * exception text first. The path accessors translate between managed strings and native ANSI
 * strings and swallow any exception, so they never throw.
 */
using System.Runtime.InteropServices;
using System;

namespace LogDebug
{
    /// <summary>
    /// Values are distinct powers of two, so combining them with | yields a mask, for example W | E
    /// gives 48.
    /// </summary>
    public enum LogLevel
    {
        T = 1,
        V = 2,
        D = 4,
        I = 8,
        W = 16,
        E = 32,
        /// <summary>
        /// EnablAll is 1 + 2 + 4 + 8 + 16 + 32 = 63, every level bit set.
        /// </summary>
        EnablAll = (LogLevel.T | LogLevel.V | LogLevel.D | LogLevel.I | LogLevel.W | LogLevel.E),
        DisableAll = 0,
    }

    public class Log
    {
        [DllImport("LogDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LogT(string s);

        [DllImport("LogDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LogV(string s);

        [DllImport("LogDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LogD(string s);

        [DllImport("LogDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LogI(string s);

        [DllImport("LogDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LogW(string s);

        [DllImport("LogDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LogE(string s);

        [DllImport("LogDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetLogLevel(int level);

        [DllImport("LogDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetLogLevel();

        /// <summary>
        /// The path is marshalled as a single-byte ANSI string, so characters outside the current
        /// ANSI code page may not survive the call.
        /// </summary>
        [DllImport("LogDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetLogFilePath([MarshalAs(UnmanagedType.LPStr)]string sPath);

        /// <summary>
        /// Returns a raw pointer to a native ANSI string; GetLogPath reads it by copying, and
        /// nothing here frees it.
        /// </summary>
        [DllImport("LogDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GetLogFilePath();

        [DllImport("LogDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetMaxTotalFileSize(int iMaxSize);

        [DllImport("LogDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetMaxTotalFileSize();

        [DllImport("LogDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetMaxFileSize(int iMaxSize);

        [DllImport("LogDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetMaxFileSize();


        public static void t(string log)
        {
            LogT(log);
        }

        public static void v(string log)
        {
            LogV(log);
        }

        public static void d(string log)
        {
            LogD(log);
        }

        public static void i(string log)
        {
            LogI(log);
        }

        public static void w(string log)
        {
            LogW(log);
        }

        public static void e(string log)
        {
            LogE(log);
        }

        /// <summary>
        /// The message is built as the log text, then ", Exception: ", then ex.ToString(), e.g.
        /// "open failed, Exception: System.IO.IOException: ..." including the stack trace.
        /// </summary>
        public static void t(string log, System.Exception ex)
        {
            LogT(log + ", Exception: " + ex.ToString());
        }

        public static void v(string log, System.Exception ex)
        {
            LogV(log + ", Exception: " + ex.ToString());
        }

        public static void d(string log, System.Exception ex)
        {
            LogD(log + ", Exception: " + ex.ToString());
        }

        public static void i(string log, System.Exception ex)
        {
            LogI(log + ", Exception: " + ex.ToString());
        }

        public static void w(string log, System.Exception ex)
        {
            LogW(log + ", Exception: " + ex.ToString());
        }

        public static void e(string log, System.Exception ex)
        {
            LogE(log + ", Exception: " + ex.ToString());
        }

        public static void SetLogPath(string sPath)
        {
            // Any exception, such as the native DLL failing to load, is caught and ignored, so a
            // failed set leaves the caller uninformed.
            try
            {
                // Null and empty both reach the native side as a null pointer, so an empty string
                // is never passed through.
                if (sPath == null || sPath == String.Empty)
                {
                    SetLogFilePath(null);
                }
                else
                {
                    SetLogFilePath(sPath);
                }
            }
            catch (System.Exception)
            {
                //void
            }
        }

        public static string GetLogPath()
        {
            string locLogPath = String.Empty;
            try
            {
                IntPtr pLocLogPath = GetLogFilePath();
                // PtrToStringAnsi returns null for a zero pointer, which the following check turns
                // into an empty string.
                locLogPath = Marshal.PtrToStringAnsi(pLocLogPath);

                if (locLogPath == null)
                {
                    locLogPath = String.Empty;
                }
            }
            catch (System.Exception)
            {
                //void
            }

            // Callers get an empty string, never null, whether the native path is unset or any
            // call failed.
            return locLogPath;
        }
    }
}
