/*
 * Builds a WPF panel that checks the registry for an installed program by its uninstall GUID and
 * shows one of three grids: not installed, installed but not set up, or set up. Clicking the panel
 * launches the program or opens a download URL. The constructor reads that URL from a second
 * uninstall entry, runs Exists_APP to resolve the executable path and folder, fills localized
 * text, starts a rotation of three info tiles, and then starts two background threads. Each thread
 * blocks on a Win32 registry change notification for its key and posts QueryAlririoDriveReady to
 * the dispatcher, so the grid choice follows registry edits. Exists_APP changes keyPath,
 * execute_Path and execute_Folder, and Get_EXE_Path and the click handler then depend on those
 * values.
 */
using LogDebug;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace BellaTo
{
    /// <summary>
    /// AlririoDrivePlg.xaml 的互動邏輯
    /// </summary>
    public partial class AlririoDrivePlg : UserControl
    {
        public AlririoDrivePlg()
        {
            InitializeComponent();
            // The URL query below uses this starting value because it runs before Exists_APP.
            // Exists_APP may later replace keyPath with the Wow6432Node root, which Get_EXE_Path
            // then reads.
            keyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            // Uninstall subkey name for the installed program; Exists_APP looks for it and
            // Get_EXE_Path reads its DisplayIcon value.
            Program_GUID = "{5D45E67C-B04E-411F-93BB-947DAAF355D5}";
            execute_Path = "";
            execute_Folder = "";

            #region Query Alririo Drive URL

            string strRegPath = keyPath + @"\{CD0ADB6F-8605-4102-BD68-9A365A652446}";
            string reg = @"HKEY_LOCAL_MACHINE\" + strRegPath;

            try
            {
                // If this subkey is absent, OpenSubKey returns null and the next line throws into
                // the catch, so execute_URL stays null and only the error is logged.
                RegistryKey uninstallKey = Registry.LocalMachine.OpenSubKey(strRegPath);  
                if (uninstallKey.GetValueNames().Contains<string>("DriveURL"))
                {
                    execute_URL = Convert.ToString(Registry.GetValue(reg, "DriveURL", RegistryValueKind.String));
                    LogDebug.Log.i("[AlririoDrivePlg] Alririo Drive URL: " + execute_URL);                   
                }
              
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[AlririoDrivePlg] Query Alririo Drive URL failed", ex);
            }
            

            #endregion

            #region Query Alririo Drive GUID

            // When the program is found, QueryAlririoDriveReady picks the grid; otherwise the
            // not-installed grid is shown. execute_flag records which state the UI was last set
            // for, and _MouseLeftButtonUp compares it with a fresh Exists_APP result to detect an
            // install or removal since then.
            if (Exists_APP(Program_GUID))
            {
                gd_Uninstall.Visibility = Visibility.Hidden;
                QueryAlririoDriveReady();

                execute_flag = true;
            }
            else
            {
                gd_Uninstall.Visibility = Visibility.Visible;
                gd_Unsetting.Visibility = Visibility.Hidden;
                gd_Setting.Visibility = Visibility.Hidden;
                execute_flag = false;
            }

            #endregion

            // InitMUI has to run after the URL query because it builds the hyperlink from
            // execute_URL.
            InitMUI();

            #region Create Thread

            // The tiles are built before the watcher threads start, and only the first tile is
            // given execute_URL.
            InitialTiles();

            threadHKCU = new System.Threading.Thread(() => QueryRegHKCU());
            // Each watcher loops forever on its own thread and never touches controls directly;
            // all UI work is posted through the Dispatcher.
            threadHKCU.SetApartmentState(System.Threading.ApartmentState.STA);
            threadHKCU.Start();

            threadHKLM = new System.Threading.Thread(() => QueryRegHKLM());
            threadHKLM.SetApartmentState(System.Threading.ApartmentState.STA);
            threadHKLM.Start();

            #endregion           
        }

        private string keyPath;
        private string Program_GUID;
        /// <summary>
        /// True when the panel was last set up for the installed state. The constructor and the
        /// click handler set it.
        /// </summary>
        private bool execute_flag;
        private string execute_URL;
        private string URL_string;
        /// <summary>
        /// Filled by Exists_APP from the DisplayIcon value, and the click handler launches this
        /// path.
        /// </summary>
        private string execute_Path;
        /// <summary>
        /// Directory part of execute_Path, cut at the last backslash and used as the working
        /// directory on launch.
        /// </summary>
        private string execute_Folder;

        /// <summary>
        /// The three tiles built by InitialTiles, handed to _pShiftTile in list order.
        /// </summary>
        private List<AlririoDrivePlgInfo> _lTiles = new List<AlririoDrivePlgInfo>();
        private ShiftTile _pShiftTile;

        /// <summary>
        /// Predefined root handles passed to RegOpenKeyEx. These are the standard Win32 values for
        /// the two hives.
        /// </summary>
        public static nuint HKEY_CURRENT_USER = new UIntPtr(0x80000001);
        public static nuint HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002);

        private const int KEY_QUERY_VALUE = 0x0001;
        private const int KEY_NOTIFY = 0x0010;
        /// <summary>
        /// KEY_READ includes KEY_NOTIFY, which RegNotifyChangeKeyValue requires on the handle it
        /// watches.
        /// </summary>
        private const int KEY_READ = 0x20019;
        /// <summary>
        /// Passed to WaitForSingleObject so the wait blocks until the event is signaled.
        /// </summary>
        private const UInt32 INFINITE = 0xFFFFFFFF;

        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Auto)]
        public static extern int RegOpenKeyEx(nuint hKey, string subKey, int ulOptions, int samDesired, out nint hkResult);

        [DllImport("Advapi32.dll")]
        static extern int RegNotifyChangeKeyValue(nint hKey, bool watchSubtree, REG_NOTIFY_CHANGE notifyFilter, nint hEvent, bool asynchronous);
        /// <summary>
        /// Only LAST_SET is passed, so the watchers wake when values under the key are written or
        /// deleted, but not when subkeys are only added or removed.
        /// </summary>
        [Flags()]
        public enum REG_NOTIFY_CHANGE : uint
        {
            NAME = 0x1,
            ATTRIBUTES = 0x2,
            LAST_SET = 0x4,
            SECURITY = 0x8,
        }

        [DllImport("advapi32.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
        static extern int RegCloseKey(nint hKey);

        /// <summary>
        /// The watchers call this with bManualReset true, so the event stays signaled until
        /// ResetEvent clears it, and each watcher clears its own.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern nint CreateEvent(nint lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern UInt32 WaitForSingleObject(nint hHandle, UInt32 dwMilliseconds);

        /// <summary>
        /// Release uses this to wake a watcher that is blocked in WaitForSingleObject.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SetEvent(nint handle);

        [DllImport("kernel32.dll")]
        static extern bool ResetEvent(nint hEvent);


        /// <summary>
        /// Watched by threadHKCU; QueryAlririoDriveReady reads the AlririoID value from this key.
        /// </summary>
        private string AlririoDriveHKCURegPath = @"Software\OEM\Alririo Drive\Data";
        private Thread threadHKCU;
        private nint ThreadEvent_HKCU;

        /// <summary>
        /// Watched by threadHKLM; QueryAlririoDriveReady looks here for a value named after the
        /// HKCU AlririoID.
        /// </summary>
        private string AlririoDriveHKLMRegPath = @"Software\Wow6432Node\OEM\Alririo Drive";
        private Thread threadHKLM;
        private nint ThreadEvent_HKLM;

        /// <summary>
        /// Runs forever on threadHKCU. While the key is missing it retries every 3 seconds; once
        /// the key opens, it arms a one-shot change notification, blocks until a value under the
        /// key or its subkeys is written, closes the handle, and loops to reopen and rearm. Result
        /// codes other than 0 and 2 match neither branch, so the loop tries again at once without
        /// waiting.
        /// </summary>
        public void QueryRegHKCU()
        {
            nint hKey;
            LogDebug.Log.i("[AlririoDrivePlg.QueryRegHKCU] Hook regedit: HKEY_CURRENT_USER\\" + AlririoDriveHKCURegPath);
            // One unsignaled manual-reset event serves as both the 3-second timer and the change
            // notification target.
            ThreadEvent_HKCU = CreateEvent(System.IntPtr.Zero, true, false, null);

            while (true)
            {
                int iResult = RegOpenKeyEx(HKEY_CURRENT_USER, AlririoDriveHKCURegPath, 0, KEY_READ, out hKey);
                if (iResult == 2)        //ERROR_FILE_NOT_FOUND = 2
                {
                    LogDebug.Log.i("[AlririoDrivePlg.QueryRegHKCU] Cant find regedit, search the regedit after 3 secs");
                    // Resetting first keeps a leftover signal from ending the wait early. The wait
                    // then lasts 3000 ms, or less if Release sets the event.
                    ResetEvent(ThreadEvent_HKCU);
                    WaitForSingleObject(ThreadEvent_HKCU, 3000);
                }
                else if (iResult == 0)
                {
                    // The panel is refreshed on every successful open because the key may have
                    // appeared or changed while no notification was registered. BeginInvoke is
                    // needed because QueryAlririoDriveReady touches controls owned by the UI
                    // thread.
                    this.Dispatcher.BeginInvoke(new Action(() => { QueryAlririoDriveReady(); }));
                    // With asynchronous true the call returns at once and signals ThreadEvent_HKCU
                    // on the next change. The notification fires only once, which is why each loop
                    // pass reopens the key and registers again.
                    RegNotifyChangeKeyValue(hKey, true, REG_NOTIFY_CHANGE.LAST_SET, ThreadEvent_HKCU, true);
                    LogDebug.Log.i("[AlririoDrivePlg.QueryRegHKCU] Wait regedit change event: HKEY_CURRENT_USER\\" + AlririoDriveHKCURegPath);
                    WaitForSingleObject(ThreadEvent_HKCU, INFINITE);
                    // Without this reset, the manual-reset event would still be signaled and would
                    // satisfy the next wait immediately.
                    ResetEvent(ThreadEvent_HKCU);
                    RegCloseKey(hKey);
                    // This second refresh shows the change that ended the wait.
                    this.Dispatcher.BeginInvoke(new Action(() => { QueryAlririoDriveReady(); }));
                }
            }
        }

        /// <summary>
        /// Same loop as QueryRegHKCU, run against the HKLM key with its own event, in the same
        /// order of open, refresh, register, wait, reset and close.
        /// </summary>
        public void QueryRegHKLM()
        {
            nint hKey;
            LogDebug.Log.i("[AlririoDrivePlg.QueryRegHKLM] Hook regedit: HKEY_LOCAL_MACHINE\\" + AlririoDriveHKLMRegPath);
            ThreadEvent_HKLM = CreateEvent(System.IntPtr.Zero, true, false, null);

            while (true)
            {
                int iResult = RegOpenKeyEx(HKEY_LOCAL_MACHINE, AlririoDriveHKLMRegPath, 0, KEY_READ, out hKey);
                if (iResult == 2)        //ERROR_FILE_NOT_FOUND = 2
                {
                    LogDebug.Log.i("[AlririoDrivePlg.QueryRegHKLM] Cant find regedit, search the regedit after 3 secs");
                    ResetEvent(ThreadEvent_HKLM);
                    WaitForSingleObject(ThreadEvent_HKLM, 3000);
                }
                else if (iResult == 0)
                {
                    this.Dispatcher.BeginInvoke(new Action(() => { QueryAlririoDriveReady(); }));
                    RegNotifyChangeKeyValue(hKey, true, REG_NOTIFY_CHANGE.LAST_SET, ThreadEvent_HKLM, true);
                    LogDebug.Log.i("[AlririoDrivePlg.QueryRegHKLM] Wait regedit change event: HKEY_LOCAL_MACHINE\\" + AlririoDriveHKLMRegPath);
                    WaitForSingleObject(ThreadEvent_HKLM, INFINITE);
                    ResetEvent(ThreadEvent_HKLM);
                    RegCloseKey(hKey);
                    this.Dispatcher.BeginInvoke(new Action(() => { QueryAlririoDriveReady(); }));
                }
            }
        }

        /// <summary>
        /// Ready means the HKCU Data key holds a non-empty AlririoID and the HKLM key holds a value
        /// named after that ID. For example, AlririoID "abc" requires an HKLM value named "abc".
        /// This method must run on the UI thread.
        /// </summary>
        public void QueryAlririoDriveReady()
        {
            try
            {
                bool isReady = true;
                string rgVal_AlririoID = null;
                if (isReady)
                {
                    // If the HKCU key is missing, OpenSubKey returns null and GetValue throws into
                    // the catch below, which then picks the grid from Exists_APP alone.
                    RegistryKey regkey = Registry.CurrentUser.OpenSubKey(AlririoDriveHKCURegPath);
                    object Obj_AlririoID = regkey.GetValue("AlririoID");
                    // An empty string counts as missing, so a cleared AlririoID leads to the unset
                    // grid.
                    if (Obj_AlririoID != null && Obj_AlririoID.ToString() != "")
                    {
                        rgVal_AlririoID = Obj_AlririoID.ToString();
                        LogDebug.Log.i("[AlririoDrivePlg.QueryAlririoDriveReady] Get regedit key value: HKEY_CURRENT_USER\\" + AlririoDriveHKCURegPath + "\\AlririoID = " + rgVal_AlririoID);
                    }
                    else
                    {
                        isReady = false;
                        LogDebug.Log.i("[AlririoDrivePlg.QueryAlririoDriveReady] Didn't find regedit key value: HKEY_CURRENT_USER\\" + AlririoDriveHKCURegPath + "\\AlririoID");
                    }
                    regkey.Close();
                }

                if (isReady)
                {
                    // If the HKLM key is missing, this likewise ends in the catch rather than the
                    // unset grid.
                    RegistryKey regkey2 = Registry.LocalMachine.OpenSubKey(AlririoDriveHKLMRegPath);
                    object Obj_DriveID = regkey2.GetValue(rgVal_AlririoID);
                    if (Obj_DriveID != null)
                    {
                        LogDebug.Log.i("[AlririoDrivePlg.QueryAlririoDriveReady] Get regedit key value: HKEY_LOCAL_MACHINE\\" + AlririoDriveHKLMRegPath + "\\" + rgVal_AlririoID);
                    }
                    else
                    {
                        LogDebug.Log.i("[AlririoDrivePlg.QueryAlririoDriveReady] Didn't find regedit key value: HKEY_LOCAL_MACHINE\\" + AlririoDriveHKLMRegPath + "\\" + rgVal_AlririoID);
                        isReady = false;
                    }
                    regkey2.Close();
                }

                // Outside the catch, the not-installed grid is never chosen; only the catch path
                // calls Exists_APP.
                if (!isReady)
                {
                    gd_Uninstall.Visibility = Visibility.Hidden;
                    gd_Unsetting.Visibility = Visibility.Visible;
                    gd_Setting.Visibility = Visibility.Hidden;
                }
                else
                {
                    gd_Uninstall.Visibility = Visibility.Hidden;
                    gd_Unsetting.Visibility = Visibility.Hidden;
                    gd_Setting.Visibility = Visibility.Visible;
                }
            }
            catch
            {
                // Reached when either key is missing or any other step throws. Exists_APP may also
                // update keyPath, execute_Path and execute_Folder here.
                if (Exists_APP(Program_GUID))
                {
                    gd_Uninstall.Visibility = Visibility.Hidden;
                    gd_Unsetting.Visibility = Visibility.Visible;
                    gd_Setting.Visibility = Visibility.Hidden;
                }
                else
                {
                    gd_Uninstall.Visibility = Visibility.Visible;
                    gd_Unsetting.Visibility = Visibility.Hidden;
                    gd_Setting.Visibility = Visibility.Hidden;
                }
            }
        }

        public void InitMUI()
        {
            // 欄位一 AlririoDrive  
            try
            {
                // The result is discarded. FindResource throws when the key is missing, and the
                // empty catch then skips all the text setup below.
                Application.Current.FindResource("MUI_SetAsAlririoDrive");

                // "Install {1} from {0}. Or please visit {2}."
                string temp = Application.Current.FindResource("MUI_AlririoDriveDesc") as string;

                // The text before "{1}" goes through String.Format with MODELNAME as {0}. The
                // hyperlink takes the place of "{1}", and the rest gets MODELNAME for its {0} too.
                // For the sample, IndexOf gives 8 and the tail starts at 11. If "{1}" is absent,
                // Substring gets -1 and throws, and the remaining labels stay empty.
                int ModelNamePoint = temp.IndexOf("{1}");
                int UrlStringPoint = ModelNamePoint + 3;

                string insertStr = temp.Substring(0, ModelNamePoint);
                string ModelNameStr = String.Format(insertStr, SettingCommon.MODELNAME);
                tb_AlririoDriveDesc.Inlines.Add(ModelNameStr);
                Hyperlink hyperlink = new Hyperlink();
                // If execute_URL is null or not an absolute URI, the Uri constructor throws. The
                // first text run has already been added at that point, and the labels below keep
                // their XAML text.
                hyperlink.NavigateUri = new Uri(execute_URL);
                hyperlink.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);
                hyperlink.Inlines.Add(execute_URL.ToString());
                tb_AlririoDriveDesc.Inlines.Add(hyperlink);

                // Only {0} is replaced in the tail, and because Replace is used instead of
                // String.Format, any other braces stay literal.
                string UrlStr = temp.Substring(UrlStringPoint).Replace("{0}", SettingCommon.MODELNAME);
                tb_AlririoDriveDesc.Inlines.Add(UrlStr);

                string tempTxt = Application.Current.FindResource("MUI_AlririoDriveSet") as string;
                // Placeholder tokens in these resources are replaced literally, either with
                // SettingCommon.MODELNAME or with a fixed name.
                tempTxt = tempTxt.Replace("%Dorrilix One%", SettingCommon.MODELNAME);
                tb_AlririoDriveSettingDesc.Text = tempTxt;

                tempTxt = Application.Current.FindResource("MUI_AlririoDriveSetTitle") as string;
                tb_AlririoDriveSettingTitleDesc.Text = tempTxt;

                tempTxt = Application.Current.FindResource("MUI_AlririoDriveUnSet") as string;
                tempTxt = tempTxt.Replace("%Dorrilix One%", SettingCommon.MODELNAME);
                tempTxt = tempTxt.Replace("%Alririo Drive%", "Alririo Drive");
                tb_AlririoDriveUnSettingDesc.Text = tempTxt;

                tempTxt = Application.Current.FindResource("MUI_AlririoDriveUnSetTitle") as string;
                tb_AlririoDriveUnSettingTitleDesc.Text = tempTxt;
            }
            catch (System.Exception)
            {
            }
        }

        private void InitialTiles()
        {
            try
            {
                string tempTxt1 = Application.Current.FindResource("MUI_AlririoDriveInfo1") as string;
                string tempTxt2 = Application.Current.FindResource("MUI_AlririoDriveInfo2") as string;
                string tempTxt3 = Application.Current.FindResource("MUI_AlririoDriveInfo3") as string;

                // The first tile's text gets a %URL% token in place of the literal one, and that
                // tile alone receives execute_URL below.
                tempTxt1 = tempTxt1.Replace("%www.alririo.com/Acerdrive%", "%URL%");
                tempTxt2 = tempTxt2.Replace("%Alririo Drive%", "Alririo Drive");
                tempTxt2 = tempTxt2.Replace("%Dorrilix One%", SettingCommon.MODELNAME);
                tempTxt3 = tempTxt3.Replace("%Dorrilix One%", SettingCommon.MODELNAME);

                // Clearing keeps the list at three tiles if this method runs more than once.
                _lTiles.Clear();
                _lTiles.Add(new AlririoDrivePlgInfo(tempTxt1, "AlririoDriveTile1", AlririoDriveManager.AlririoDriveTiles.FirstPage, this, execute_URL));
                _lTiles.Add(new AlririoDrivePlgInfo(tempTxt2, "AlririoDriveTile2", AlririoDriveManager.AlririoDriveTiles.SecondPage, this, null));
                _lTiles.Add(new AlririoDrivePlgInfo(tempTxt3, "AlririoDriveTile3", AlririoDriveManager.AlririoDriveTiles.ThirdPage, this, null));

                // StartShiftTile clears the grid before the rotation starts, so this child is
                // removed again at once.
                gd_InfoTile.Children.Add(_lTiles[0]);

                StartShiftTile();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds the rotation from scratch. It clears gd_InfoTile, creates a new ShiftTile bound
        /// to it with the two time spans and the indicator name, adds the tiles in list order, and
        /// starts shifting. After another call the handlers reach only the newest ShiftTile.
        /// </summary>
        public void StartShiftTile()
        {
            try
            {
                gd_InfoTile.Children.Clear();
                _pShiftTile = new ShiftTile();
                _pShiftTile.Initialize(gd_InfoTile, new TimeSpan(0, 0, 0, 1), new TimeSpan(0, 0, 5), "img_PageOn_Blue");

                foreach (AlririoDrivePlgInfo tile in _lTiles)
                {
                    _pShiftTile.Add(tile);
                }
                _pShiftTile.StartTileShift();
            }
            catch (System.Exception)
            {
            }
        }

        public object GetUIComponent()
        {
            return this;
        }

        /// <summary>
        /// Both Abort calls run before the two SetEvent calls. SetEvent signals each watcher's
        /// event so that a WaitForSingleObject in progress returns.
        /// </summary>
        public void Release()
        {
            threadHKCU.Abort();
            threadHKLM.Abort();
            SetEvent(ThreadEvent_HKCU);
            SetEvent(ThreadEvent_HKLM);
        }

        /// <summary>
        /// Returns true only when three checks pass: the GUID appears under either uninstall root,
        /// its DisplayIcon names an existing file, and that file's folder exists. Finding the GUID
        /// under the alternative root stores that root in keyPath, so later calls and Get_EXE_Path
        /// look there first. As side effects it sets execute_Path and, once the file exists,
        /// execute_Folder.
        /// </summary>
        public bool Exists_APP(string GUID)
        {
            string alternativeKeyPath;
            bool flag = false;
            if (GUID == null)
            {
                return false;
            }

            try
            {
                RegistryKey hookKey = Registry.LocalMachine.OpenSubKey(keyPath);
                alternativeKeyPath = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                if (hookKey.GetSubKeyNames().Contains(GUID))
                {
                    flag = true;
                }
                else
                {
                    RegistryKey ckey = Registry.LocalMachine.OpenSubKey(alternativeKeyPath);
                    if (ckey.GetSubKeyNames().Contains(GUID))
                    {
                        keyPath = alternativeKeyPath;
                        flag = true;
                    }
                }
            }
            catch
            {
                RegistryKey hookKey = Registry.LocalMachine.OpenSubKey(keyPath);
                alternativeKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                if (hookKey.GetSubKeyNames().Contains(GUID))
                {
                    flag = true;
                }
                else
                {
                    RegistryKey ckey = Registry.LocalMachine.OpenSubKey(alternativeKeyPath);
                    if (ckey.GetSubKeyNames().Contains(GUID))
                    {
                        keyPath = alternativeKeyPath;
                        flag = true;
                    }
                }
            }

            if (flag)
            {
                execute_Path = Get_EXE_Path();
                // A DisplayIcon value that carries an icon index after the path, such as ",0",
                // fails this check and counts as not installed.
                flag = File.Exists(execute_Path);
            }

            if (flag)
            {
                // The folder is everything before the last backslash, so C:\App\run.exe gives
                // C:\App. A path with no backslash makes Substring throw.
                execute_Folder = execute_Path.Substring(0, execute_Path.LastIndexOf(@"\"));
                flag = Directory.Exists(execute_Folder);
                LogDebug.Log.i("[AlririoDrivePlg.Exists_APP] Alririo Drive is exist.");
            }

            return flag;
        }

        /// <summary>
        /// Reads DisplayIcon from the program's uninstall entry under the current keyPath and
        /// returns an empty string when that value is absent. On an exception it returns the
        /// registry path text instead, which then fails the caller's File.Exists check.
        /// </summary>
        private string Get_EXE_Path()
        {
            string uninstallKeyPath = keyPath + @"\" + Program_GUID;
            string reg = @"HKEY_LOCAL_MACHINE\" + uninstallKeyPath;
            string return_str = string.Empty;

            try
            {

                if (Registry.LocalMachine.OpenSubKey(uninstallKeyPath).GetValueNames().Contains<string>("DisplayIcon"))
                {
                    return_str = Convert.ToString(Registry.GetValue(reg, "DisplayIcon", RegistryValueKind.String));
                }
                LogDebug.Log.i("[AlririoDrivePlg.Get_EXE_Path] Alririo Drive path:" + return_str);
                return return_str;
            }
            catch (System.Exception ex)
            {
                LogDebug.Log.i("[AlririoDrivePlg.Get_EXE_Path] Query Alririo Drive fail:", ex);
                return reg;
            }
        }

        /// <summary>
        /// Invoke runs the body synchronously on the UI thread, so callers may be on any thread.
        /// Showing makes gd_InfoTile visible and scales TutorialScale from 0 to 1 over 0.3 s.
        /// Hiding only runs the reverse scale and leaves Visibility unchanged, so the grid stays
        /// visible at zero size.
        /// </summary>
        public void SetTileVisibility(bool isVisible)
        {

            this.Dispatcher.Invoke((Action)(() =>
            {
                #region code
                if (isVisible)
                {
                    gd_InfoTile.Visibility = Visibility.Visible;

                    DoubleAnimation da = new DoubleAnimation();
                    da.BeginTime = TimeSpan.FromSeconds(0);
                    da.Duration = TimeSpan.FromSeconds(0.3);
                    da.From = 0;
                    da.To = 1;

                    TutorialScale.BeginAnimation(ScaleTransform.ScaleXProperty, da);
                    TutorialScale.BeginAnimation(ScaleTransform.ScaleYProperty, da);
                }
                else
                {
                    DoubleAnimation da = new DoubleAnimation();
                    da.BeginTime = TimeSpan.FromSeconds(0);
                    da.Duration = TimeSpan.FromSeconds(0.3);
                    da.From = 1;
                    da.To = 0;

                    TutorialScale.BeginAnimation(ScaleTransform.ScaleXProperty, da);
                    TutorialScale.BeginAnimation(ScaleTransform.ScaleYProperty, da);
                }
                #endregion
            }));
        }

        #region 視窗動作

        /// <summary>
        /// Swaps the Visibility values of img_CloseS and img_InfoS, so if exactly one was shown
        /// before, exactly one is shown after.
        /// </summary>
        private void ExchangeButtonVisibility()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    Visibility pGridVisible = img_CloseS.Visibility;

                    this.img_CloseS.Visibility = this.img_InfoS.Visibility;
                    this.img_InfoS.Visibility = pGridVisible;
                }
                catch
                {
                }
            }));
        }

        /// <summary>
        /// Each branch calls Exists_APP again, so one click may query the registry up to four
        /// times, and the newest result decides the branch. A detected install sets the flag,
        /// refreshes the grids and launches the program. A detected removal clears the flag, shows
        /// the not-installed grid and opens the URL. Any failure, including a null execute_URL,
        /// ends in the empty catch.
        /// </summary>
        private void _MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (Exists_APP(Program_GUID) && execute_flag)
                {
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.FileName = execute_Path;
                    info.WorkingDirectory = execute_Folder;
                    info.Arguments = "-LaunchAlririoDrive";
                    Process.Start(info);
                    LogDebug.Log.i("[AlririoDrivePlg._MouseLeftButtonUp] Launch Alririo Drive; FileName" + execute_Path + " ; WorkingFolder: " + execute_Folder + " ; Arguments: " + info.Arguments);
                }

                else if (Exists_APP(Program_GUID) && !execute_flag)
                {
                    execute_flag = true;
                    gd_Uninstall.Visibility = Visibility.Hidden;
                    QueryAlririoDriveReady();
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.FileName = execute_Path;
                    info.WorkingDirectory = execute_Folder;
                    info.Arguments = "-LaunchAlririoDrive";
                    Process.Start(info);
                    LogDebug.Log.i("[AlririoDrivePlg._MouseLeftButtonUp] Launch Alririo Drive; FileName" + execute_Path + " ; WorkingFolder: " + execute_Folder + " ; Arguments: " + info.Arguments);
                }

                else if (!Exists_APP(Program_GUID) && execute_flag)
                {
                    execute_flag = false;
                    gd_Uninstall.Visibility = Visibility.Visible;
                    gd_Setting.Visibility = Visibility.Hidden;
                    gd_Unsetting.Visibility = Visibility.Hidden;
                    Process.Start(execute_URL);
                    LogDebug.Log.i("[AlririoDrivePlg._MouseLeftButtonUp] Launch Alririo Drive URL: " + execute_URL);
                }

                else if (!Exists_APP(Program_GUID) && !execute_flag)
                {
                    Process.Start(execute_URL);
                    LogDebug.Log.i("[AlririoDrivePlg._MouseLeftButtonUp] Launch Alririo Drive URL: " + execute_URL);
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void gd_InfoArrow_MouseEnter(object sender, MouseEventArgs e)
        {
            gd_InfoArrow.Visibility = Visibility.Visible;
            // Rotation pauses while the pointer is over the arrows, and the leave handler resumes
            // it. Unlike the click handlers, these two handlers have no try block.
            _pShiftTile.SuspendTileShift();
        }

        private void gd_InfoArrow_MouseLeave(object sender, MouseEventArgs e)
        {
            gd_InfoArrow.Visibility = Visibility.Hidden;
            _pShiftTile.ContinueTileShift();
        }

        private void img_CloseS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SetTileVisibility(false);
                this.ExchangeButtonVisibility();
            }
            catch
            {
            }
        }

        private void img_Left_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this._pShiftTile.MoveTileReverse();
            }
            catch
            {
            }
        }

        private void img_Right_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this._pShiftTile.MoveTile();
            }
            catch
            {
            }
        }

        private void img_InfoS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SetTileVisibility(true);
                this.ExchangeButtonVisibility();
            }
            catch
            {
            }
        }

        #endregion

        /// <summary>
        /// Opens the link's absolute URI and marks the event handled so the hyperlink does not also
        /// navigate by itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void WriteConfigInfo(CheckBox CheckObject, string Key, ReadWriteIni.IniLocation ConfigLoc)
        {
        }

    }
}
