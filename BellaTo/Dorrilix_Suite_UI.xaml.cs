/*
 * Starts the WPF application: it creates a named upgrade mutex, sets logging from the registry,
 * and lets the process go on only if it is the single instance in its session and the mutex is not
 * held elsewhere. A second instance brings the existing window forward and exits; a mutex held
 * elsewhere makes it send an error command to the upgrade tool over a named pipe and exit. A
 * surviving process merges a brand and DPI style dictionary and a culture language dictionary into
 * the application resources, then records the launch argument.
 */
using CommTools;
using LogDebug;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace BellaTo
{
    public partial class App : Application
    {
        private static string NAME = "[BellaTo]";
        private const int MSG_TRANS_END = 0x7e9;
        private const int MSG_TRANS_ERROR = 0x7ea;
        private const int SW_RESTORE = 9;
        private const int WS_SHOWNORMAL = 1;
        private static Mutex s_MutexForUpgrade = null;//Upgrader
        private static SingleInstance singleInstance;

        /// <summary>
        /// Sequential layout of three 32-bit ints, so StructToBytes yields 12 bytes in field order:
        /// Command, State, Data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NAMEDPIPE_COMMAND
        {
            public int Command;
            public int State;
            public int Data;
        }

        #region Single instance
        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("User32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("User32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        #endregion
        ///
        /// 将一个object类型结构体转换为byte数组
        ///
        internal static byte[] StructToBytes(object structObj)
        {
            // Copies the struct through a temporary unmanaged buffer of its marshalled size, which
            // the finally block frees whether or not the copy throws.
            int rawsize = Marshal.SizeOf(structObj);
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            try
            {
                Marshal.StructureToPtr(structObj, buffer, false);
                byte[] data = new byte[rawsize];
                Marshal.Copy(buffer, data, 0, rawsize);
                return data;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

        }

        /// <summary>
        /// The array should hold at least Marshal.SizeOf of T bytes, since PtrToStructure reads
        /// that many from a buffer only bytes.Length long.
        /// </summary>
        internal static T BytesToStruct<T>(byte[] bytes)
        {
            int rawsize = bytes.Length;
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            try
            {
                Marshal.Copy(bytes, 0, buffer, rawsize);
                return (T)Marshal.PtrToStructure(buffer, typeof(T));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            bool mutexCreated;
            // When mutexCreated is true this thread already owns the mutex and the WaitOne below
            // succeeds at once as a recursive acquire; when it already existed, ownership is not
            // granted here and WaitOne decides.
            s_MutexForUpgrade = new Mutex(true, "DorrilixSuiteV1", out mutexCreated);
            // Runs before the first log call so the level and log path from the registry apply to
            // every message.
            SetLogLevel();

            if (!SingleInstance())
            {
                Log.i(NAME + "[OnStartup] there is already another instance");
                //for multi-user then this process close the upgrade mute
                if (s_MutexForUpgrade != null)
                     s_MutexForUpgrade.Close();
                HandleSingleInstance();
                Environment.Exit(0);
                return;
            }
            // A zero timeout makes this a non-blocking test; false means another process holds the
            // mutex, which is taken as the upgrade tool running.
            if (!s_MutexForUpgrade.WaitOne(0, false))
            {
                Log.i("[Startup] Upgrade tool is running.");
                UpgradeIsRunning();
                Environment.Exit(0);
                return;
            }

            Log.i(NAME + "[OnStartup] Start application.");
            // Resources are merged before base.OnStartup raises the Startup event, so handlers and
            // windows created after it already find the style and language keys.
            LoadResource();

            if (e.Args.Length > 0)
            {
                // Only the first argument is checked, case-sensitively; with no arguments the flag
                // keeps its default of false.
                if (e.Args[0].Equals("-applaunch"))
                {
                    CheckEnvironment.Instance.SetAPPLaunchStatus(true);
                }
                else
                {
                    CheckEnvironment.Instance.SetAPPLaunchStatus(false);
                }

            }

            base.OnStartup(e);

        }

        private void UpgradeIsRunning()
        {
            try
            {
                Log.i("[Startup] Upgrade tool is running.");
                NAMEDPIPE_COMMAND namedPipeCommand = new NAMEDPIPE_COMMAND();
                // Only Data is set, to the error code; Command and State stay 0.
                namedPipeCommand.Data = MSG_TRANS_ERROR;

                NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", "AlririoSoftwareUpdateApplication", PipeDirection.InOut);
                byte[] buffer = StructToBytes(namedPipeCommand);


                try
                {
                    Log.i("[Startup] Send message to upgrade tool.");
                    // Waits at most 1000 ms for the local pipe server; a timeout or write failure
                    // is only logged, and the caller still exits.
                    pipeClient.Connect(1000);
                    pipeClient.Write(buffer, 0, buffer.Length);
                }
                catch (Exception ex)
                {
                    Log.e("[Startup] Can't send message to upgrade tool.", ex);
                }

                pipeClient.Close();
                if (s_MutexForUpgrade != null)
                    s_MutexForUpgrade.Close();

            }
            catch (Exception ex)
            {
                Log.e("[Startup] pipeClient can't work.", ex);
            }

        }

        private void HandleSingleInstance()
        {
            Process[] instances = Process.GetProcessesByName(CheckEnvironment.AssemblyName);
            foreach (Process instance in instances)
            {
                IntPtr hWnd = instance.MainWindowHandle;
                // A window that is not minimized is restored first; after SetForegroundWindow it
                // is restored again, which also brings back one that was minimized.
                if (!IsIconic(hWnd))
                {
                    ShowWindowAsync(hWnd, SW_RESTORE);
                }
                SetForegroundWindow(hWnd);
                ShowWindowAsync(hWnd, SW_RESTORE);
            }
        }

        /// <summary>
        /// 加载资源档
        /// </summary>
        public void LoadResource()
        {
            string strResource = string.Empty;
            int iDpi = 96;
            string strBrand = "Alririo";

            ResourceDictionary _languageResource = new ResourceDictionary();
            ResourceDictionary _styleResource = new ResourceDictionary();

            iDpi = CheckEnvironment.Instance.CheckDPI();
            strBrand = CheckEnvironment.Instance.CheckBrand().Replace(" ", string.Empty);
            LogDebug.Log.i("[LoadResource] Brand:" + strBrand + " DPI:" + iDpi);

            try
            {
                // Combines the space-free brand and the DPI step, so brand "Some Brand" at 120 DPI
                // loads "SomeBrandStyle_120.xaml". Setting Source loads the dictionary at once, so
                // a missing file throws here and the 96-DPI default style is used instead.
                _styleResource.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/Style/" + strBrand + "Style_" + iDpi.ToString() + ".xaml");
            }
            catch (Exception ex)
            {
                _styleResource.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/Style/AlririoStyle_96.xaml");
                LogDebug.Log.e("[LoadResource] Exception when Load Style:" + strBrand + "Style_" + iDpi + ".xaml", ex);
            }

            try
            {
                string getCurrentCulture = System.Globalization.CultureInfo.CurrentUICulture.ToString().ToUpper();

                // Brazilian Portuguese and the Norwegian variants map to their own files; any
                // other culture uses its parent's name, for example "de-DE" becomes "de" and loads
                // "de.xaml", and any failure falls back to English.
                if (getCurrentCulture.Equals("PT-BR"))
                {
                    strResource = "pt-BR";
                }
                else if (getCurrentCulture.Equals("NO") || getCurrentCulture.Equals("NB-NO") || getCurrentCulture.Equals("NN-NO"))//NO
                {
                    strResource = "no";
                }
                else
                {
                    strResource = System.Globalization.CultureInfo.CurrentUICulture.Parent.Name;
                }

                LogDebug.Log.i("[LoadResource] Localization is :" + strResource);
                _languageResource.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/MUI/" + strResource.ToLower() + ".xaml");

            }
            catch (Exception ex)
            {
                _languageResource.Source = new Uri("pack://application:,,,/" + CheckEnvironment.AssemblyName + ";component/Resource/MUI/en.xaml");
                LogDebug.Log.e("[LoadResource] Exception when Load MultiLanguage:" + strResource, ex);
            }

            // Clearing first makes a repeat call replace the dictionaries instead of stacking
            // them. Style is added before language, so on a duplicate key the language dictionary
            // wins.
            if (Application.Current.Resources.MergedDictionaries.Count > 0)
            {
                Application.Current.Resources.MergedDictionaries.Clear();
            }

            if (_styleResource != null)
            {
                Application.Current.Resources.MergedDictionaries.Add(_styleResource);
            }

            if (_languageResource != null)
            {
                Application.Current.Resources.MergedDictionaries.Add(_languageResource);
            }
        }

        /// <summary>
        /// 读取注册表 檢查使用者權限
        /// </summary>
        public bool IsAdmin()
        {
            // True only when the parsed last logged-on name equals the lowercased, trimmed current
            // user name, for example "PC\User1" and "User1" both giving "user1", and the principal
            // is in the Administrator role; a name mismatch returns false without the role check.
            bool isAdmin = false;
            if (CheckEnvironment.LastLoginUserName == Environment.UserName.ToLower().Trim())
            {//not connect to domain 
                isAdmin = true;
            }
            try
            {
                WindowsIdentity id = WindowsIdentity.GetCurrent();
                WindowsPrincipal roleCheck = new WindowsPrincipal(id);
                if (isAdmin)
                {//not connect to domain                 
                    isAdmin = roleCheck.IsInRole(WindowsBuiltInRole.Administrator);
                }
                LogDebug.Log.i("[IsAdmin] isAdmin: " + isAdmin.ToString());
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[IsAdmin] Ckecker Administrator error!" + ex.ToString());
            }


            return isAdmin;
        }

        /// <summary>
        /// DorrilixSuiteLog is read as a decimal number, first under Wow6432Node and then under the
        /// native key, and clamped to 0..63. For example, 100 → 63 and -5 → 0. A missing value
        /// gives 0.
        /// </summary>
        private static void SetLogLevel()
		{
			string rootKey = "HKEY_LOCAL_MACHINE";
			string subKey = "SOFTWARE\\Wow6432Node\\OEM\\DorrilixSuite";
			string regKey = rootKey + "\\" + subKey;
			// Registry.GetValue returns null when the key or the value is missing, which sends the
			// search on to the native key.
			object obj = Microsoft.Win32.Registry.GetValue(regKey, "DorrilixSuiteLog", null);
			int logLevel = 0;
			if(obj != null)
			{
				logLevel = Convert.ToInt32(obj.ToString(), 10);
				if(logLevel > 63) {
				 logLevel = 63;
				} else if (logLevel < 0)
				{
					logLevel =0;
				}
			}else{
				subKey = "SOFTWARE\\OEM\\DorrilixSuite";
            	regKey = rootKey + "\\" + subKey;
            	obj = Microsoft.Win32.Registry.GetValue(regKey, "DorrilixSuiteLog", null);
				if(obj != null)
				{
					logLevel = Convert.ToInt32(obj.ToString(), 10);
					if (logLevel > 63){
						logLevel = 63;
					}else if (logLevel < 0){
						logLevel =0;
					}
				}
			}

			try 
			{
				// Failures while applying the level or path are ignored so startup can continue.
				Log.SetLogLevel(logLevel);
				Log.SetLogPath(@"C:\ProgramData\Alririo\Dorrilix Suite\Logs\UI");
			}
			catch
			{}
		}

        public static bool SingleInstance()
        {
            // The name includes the session id, for example "SETTINGMANAGER_MUTEX_1" in session 1,
            // so processes in different sessions use different names.
            string mutexName = "SETTINGMANAGER_MUTEX_" + Process.GetCurrentProcess().SessionId;
            singleInstance = new SingleInstance(mutexName);
            if (!singleInstance.IsSingleInstance) return false;
            return true;
        }

    }
}
