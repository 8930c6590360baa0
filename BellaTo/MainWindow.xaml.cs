/*
 * Builds the main portal window and runs its startup. The constructor shows a loading window on
 * its own STA thread and picks styles from a registry theme that is read once and cached. It trims
 * the layout for every model other than DorrilixOne, then works out a shrink factor so the 788 by
 * 504 design fits the primary screen. On Loaded, each plugin's UI goes into a grid cell chosen by
 * plugin type and model, a named pipe server and a settings update start on pool threads, the
 * scale is applied and the loading window closes. Pipe commands from 1001 to 2999 go to Smart
 * Control, and window messages 1028, 1030 and 1031 show the window, close child windows or quit.
 */
using CommTools;
using LogDebug;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

using BellaTo.Properties;

namespace BellaTo
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Window message numbers checked in MessageProc, which Window_SourceInitialized hooks to
        /// this window's handle.
        /// </summary>
        const int MSG_SMART_SHOW = 1028;
        const int MSG_Tray_SHOW = 1029;
        const int MSG_Tray_CLOSE = 1030;
        const int MSG_Tray_QUIT = 1031;
        /// <summary>
        /// Design size of the full layout in device-independent units. DetermineScale fits it to
        /// the screen, and Window_Loaded multiplies the window height by ScaleRate.
        /// </summary>
        const int WndWidth = 788;
        const int WndHeight = 504;
        /// <summary>
        /// Shrink factor set by DetermineScale. It starts at 1 and only goes down, in steps of 0.1.
        /// Because it is static, every reader sees the value left by the last call.
        /// </summary>
        public static double ScaleRate = 1;
        private const string NAME = "[MainWindow] ";

        /// <summary>
        /// Caches for GetTheme and GetModel. None means the registry has not been read yet; after
        /// the first read the value is never None again.
        /// </summary>
        private static Theme CurrentTheme = Theme.None;
        private static Model CurrentModel = Model.None;

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        static extern IntPtr FindWindowByCaption(IntPtr ZeroOnly, string lpWindowName);
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("shell32.dll")]
        static extern IntPtr ShellExecute(IntPtr hwnd, StringBuilder lpszOp, StringBuilder lpszFile, StringBuilder lpszParams, StringBuilder lpszDir, int FsShowCmd);
        [DllImport("kernel32.dll")]
        internal static extern uint WTSGetActiveConsoleSessionId();
        
        /// <summary>
        /// Native handle of this window, set in Window_SourceInitialized and used there to attach
        /// MessageProc.
        /// </summary>
        private IntPtr g_Hwnd = IntPtr.Zero;

        /// <summary>
        /// Filled by InitialPlugin; SetPlugin walks it in that order to add the tiles.
        /// </summary>
        List<DorrilixSuitePlugin> _lPlugins = new List<DorrilixSuitePlugin>();
        SettingUI _pSettingWindow;
        MaskUI _pMaskWindow;
        LoadingWnd _pLoadingWindow;
        /// <summary>
        /// Owns the loading window and runs its dispatcher. LoadingWindow_Close reaches that window
        /// through Dispatcher.FromThread on this thread.
        /// </summary>
        Thread _pLoadingWindowThread;
        /// <summary>
        /// Set when the user clicks close on the loading window. The Closed handler checks it, and
        /// Window_Loaded checks it at its start and end, so startup ends the process instead of
        /// showing the main window.
        /// </summary>
        bool _pAppClose = false;

        public MainWindow()
        {
            InitializeComponent();
            // A regional Arabic culture such as ar-SA has parent ar, which upper-cases to AR, so
            // the whole window is mirrored right to left.
            if (System.Globalization.CultureInfo.CurrentUICulture.Parent.Name.ToUpper().Equals("AR"))
                this.FlowDirection = FlowDirection.RightToLeft;

            // Stays out of the taskbar until Window_Loaded reaches its end.
            this.ShowInTaskbar = false;

            // 為了讓Logo能更快出現，將耗時函數丟到thread
            #region Loading Progress
            this._pLoadingWindowThread = new Thread(new ThreadStart(() =>
            {
                // The loading window is created on this thread, so only this thread's dispatcher
                // may touch it. Dispatcher.Run keeps the thread pumping messages until that
                // dispatcher shuts down.
                this._pLoadingWindow = new LoadingWnd();
                this._pLoadingWindow.Event_Click_Close += new EventHandler<RoutedEventArgs>(_pLoadingWindow_Event_Click_Close);
                this._pLoadingWindow.Show();
                this._pLoadingWindow.Closed += new EventHandler(_pLoadingWindow_Closed);
                System.Windows.Threading.Dispatcher.Run();
            }));
            // WPF windows need a single-threaded apartment, and the state must be set before
            // Start.
            this._pLoadingWindowThread.SetApartmentState(ApartmentState.STA);
            this._pLoadingWindowThread.Start();
            #endregion

            #region Change Theme and Model
            Theme eTheme = MainWindow.GetTheme();
            if (eTheme == Theme.HelloKitty)
            {
                this.img_Logo.Style = (Style)System.Windows.Application.Current.FindResource("Logo_Kitty");
                this.btn_Setting.Style = (Style)System.Windows.Application.Current.FindResource("SettingSmall_Kitty");
                this.btn_Close.Style = (Style)System.Windows.Application.Current.FindResource("CloseWindowSmall_Pink");
                this.btn_Minimize.Style = (Style)System.Windows.Application.Current.FindResource("Minimize_Small_Pink");
                this.gd_Copyright.Visibility = Visibility.Visible;
            }
            else
            {
                this.img_Logo.Style = (Style)System.Windows.Application.Current.FindResource("Logo");
                this.btn_Setting.Style = (Style)System.Windows.Application.Current.FindResource("SettingSmall");
                this.btn_Close.Style = (Style)System.Windows.Application.Current.FindResource("CloseWindowSmall");
                this.btn_Minimize.Style = (Style)System.Windows.Application.Current.FindResource("Minimize_Small");
                this.gd_Copyright.Visibility = Visibility.Hidden;
            }

            Model eModel = MainWindow.GetModel();
            // Every model other than DorrilixOne hides the right column and narrows the window to
            // 550. Window_Loaded later scales this narrowed width.
            if (eModel != Model.DorrilixOne)
            {
                this.gd_right.Visibility = Visibility.Collapsed;
                this.Width = 550;
                SettingCommon.APPLICATIONNAME = "Alririo Dorrilix Suite - Lite";
            }

            // Batman gets the M1-601 label, matching GetModel's mapping of that registry name. Any
            // other model, DorrilixOne included, keeps the default label.
            switch (eModel)
            {
                case Model.Batman:
                    SettingCommon.MODELNAME = "M1-601";
                    break;
                case Model.Bianco:
                    SettingCommon.MODELNAME = "S1-600";
                    break;
                case Model.Superman:
                    SettingCommon.MODELNAME = "M2-601";
                    break;
                default:
                    SettingCommon.MODELNAME = "Dorrilix One";
                    break;
            }
            // Set after the Lite branch, so the title shows the Lite name on the smaller models.
            this.tb_Title.Text = SettingCommon.APPLICATIONNAME;
            #endregion

            // Runs last in the constructor; Window_Loaded uses the ScaleRate it leaves.
            this.DetermineScale();
        }

        /// <summary>
        /// Runs on a pool thread queued by Window_Loaded. Any failure to start the tray executable
        /// is swallowed. Command 3001 then goes to the service pipe, and only a false return from
        /// that send sets the launch status to true.
        /// </summary>
        public void ThreadUpdateSetting()
        {
            try
            {
                System.Diagnostics.Process.Start("DorrilixSuiteTray.exe");
            }catch{}

            bool bRet = false;
            bRet = NamePipedSender.Instance.SendNamepipe(SettingCommon.NAMEPIPE_ServiceKEY, SettingCommon._iAllControlStatus);
            if (!bRet)
            {
                CheckEnvironment.Instance.SetAPPLaunchStatus(true);
            }
        }

        /// <summary>
        /// Runs on the loading thread. If the user asked to quit, Environment.Exit is invoked on
        /// the application dispatcher, and the loading thread waits for it. Otherwise, shutting
        /// down the loading dispatcher ends its Dispatcher.Run, so the loading thread can finish.
        /// </summary>
        private void _pLoadingWindow_Closed(object sender, EventArgs e)
        {
            if (this._pAppClose)
            {
                try
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        System.Environment.Exit(Environment.ExitCode);
                    }));
                }
                catch { }
            }
            else
            {
                this._pLoadingWindow.Dispatcher.InvokeShutdown();
            }
        }

        /// <summary>
        /// The flag is set before the thread is aborted, so Window_Loaded sees it at its start or
        /// end and exits.
        /// </summary>
        private void _pLoadingWindow_Event_Click_Close(object sender, RoutedEventArgs e)
        {
            this._pAppClose = true; 
            this._pLoadingWindowThread.Abort();
        }

        /// <summary>
        /// Invoke blocks until the loading thread has run Close. The IsAlive check skips the call
        /// once that thread has ended. Closing fires _pLoadingWindow_Closed, which shuts the
        /// loading dispatcher down.
        /// </summary>
        void LoadingWindow_Close()
        {
            if (this._pLoadingWindowThread.IsAlive)
            {
                System.Windows.Threading.Dispatcher.FromThread(this._pLoadingWindowThread).Invoke(new Action(() =>
                {
                    try
                    {
                        this._pLoadingWindow.Close();
                    }
                    catch (Exception) { }
                }));
            }
        }

        /// <summary>
        /// An exception from any Instance getter stops the adds, so the list keeps only the
        /// managers added before it.
        /// </summary>
        void InitialPlugin()
        {
            try
            {
                this._lPlugins.Add(SystemInfoManager.Instance);
                this._lPlugins.Add(AlririoDriveManager.Instance);
                this._lPlugins.Add(SmartControlManager.Instance);
                this._lPlugins.Add(CareCenterManager.Instance);
                this._lPlugins.Add(RAIDSetupManager.Instance);
                this._lPlugins.Add(abPhotoManager.Instance);
                this._lPlugins.Add(abMediaManager.Instance);
            }
            catch { }
        }

        /// <summary>
        /// DorrilixOne fills all six cells. Other models skip drive, care center and RAID, and put
        /// media and photo into the two middle-bottom cells. abMedia and abMusic share one cell.
        /// </summary>
        void SetPlugin()
        {
            // One exception ends the whole loop, so plugins after the failing one get no tile.
            try
            {
                foreach (var plugin in this._lPlugins)
                {
                    var pluginType = plugin.GetPluginType();
                    switch (pluginType)
                    {
                        case DorrilixSuitePlugin.PluginType.System:
                            CreatePluginTile(plugin, gd_LeftAll);
                            break;
                        case DorrilixSuitePlugin.PluginType.SmartControl:
                            CreatePluginTile(plugin, gd_MiddleUp);
                            break;
                        case DorrilixSuitePlugin.PluginType.AlririoDrive:
                            // GetModel is cached after its first call, so these repeated calls do
                            // not read the registry again.
                            if (MainWindow.GetModel() == Model.DorrilixOne)
                                CreatePluginTile(plugin, gd_RightUp);
                            break;
                        case DorrilixSuitePlugin.PluginType.CareCenter:
                            if (MainWindow.GetModel() == Model.DorrilixOne)
                                CreatePluginTile(plugin, gd_MiddleDownLeft);
                            break;
                        case DorrilixSuitePlugin.PluginType.RAIDSetup:
                            if (MainWindow.GetModel() == Model.DorrilixOne)
                                CreatePluginTile(plugin, gd_middleDownRight); 
                            break;
                        // On DorrilixOne, media takes the lower-right column. On other models it
                        // takes the cell that CareCenter uses on DorrilixOne, since CareCenter is
                        // skipped there.
                        case DorrilixSuitePlugin.PluginType.abMedia:
                        case DorrilixSuitePlugin.PluginType.abMusic:
                            if (MainWindow.GetModel() == Model.DorrilixOne)
                                CreatePluginTile(plugin, gd_RightDownLeft);
                            else
                                CreatePluginTile(plugin, gd_MiddleDownLeft);
                            break;
                        // Photo follows the same pattern and takes RAID's cell on models other
                        // than DorrilixOne.
                        case DorrilixSuitePlugin.PluginType.abPhoto:
                            if (MainWindow.GetModel() == Model.DorrilixOne)
                                CreatePluginTile(plugin, gd_RightDownRight);
                            else
                                CreatePluginTile(plugin, gd_middleDownRight);
                            break;
                    }
                }
            }
            catch {/* Do Nothing */}
        }

        /// <summary>
        /// A null component leaves the cell empty. A component that is not a FrameworkElement
        /// becomes null after the as cast, so Add throws and the catch swallows it.
        /// </summary>
        void CreatePluginTile(DorrilixSuitePlugin plugin, Grid gd_Target)
        {
            try
            {
                object _pUIComponent = plugin.GetUIComponent();
                if (_pUIComponent != null)
                {
                    FrameworkElement _pFrameElement_Always = _pUIComponent as FrameworkElement;
                    gd_Target.Children.Add(_pFrameElement_Always);
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs once, when the window loads. Plugins are placed before scaling. The pipe server and
        /// the settings update run on pool threads, so loading does not wait for them. The loading
        /// window closes only after layout, and the exit flag is checked again because the user may
        /// have clicked close in the meantime.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The user may close the loading window before Loaded fires; the process then ends
                // before any plugin is created.
                if (this._pAppClose)
                {
                    try
                    {
                        System.Environment.Exit(0);
                    }
                    catch (Exception) { }
                    return;
                }

                #region Load UI

                #region Inital PlugInMngr
                // Plugins must be in the list before SetPlugin places them.
                InitialPlugin();
                SetPlugin();
                #endregion
                
                // When the launch status is set, the window stays hidden. Message 1028 with wParam
                // 1 can show it later.
                if (CheckEnvironment.Instance.GetAPPLaunchStatus())
                {
                    this.Visibility = Visibility.Hidden;
                }
                #endregion

                #region NamePipe Server
                ThreadPool.QueueUserWorkItem((state) =>
                    {
                        NamePipeServer();
                    });
                #endregion

                #region Thread Update Setting
                ThreadPool.QueueUserWorkItem((state) =>
                    {
                        ThreadUpdateSetting();
                    });
                #endregion
                
                // A rate of 1 means the design size fits. Otherwise the content transform and the
                // window size shrink together, and the window moves to the top-left of the screen.
                // For example, at 0.9 the height becomes 504 × 0.9 = 453.6.
                if (MainWindow.ScaleRate != 1)
                {
                    this.ScaleMainWnd.ScaleX = MainWindow.ScaleRate;
                    this.ScaleMainWnd.ScaleY = MainWindow.ScaleRate;
                    this.Height = WndHeight * MainWindow.ScaleRate;
                    // From the width set so far, which is the Lite width on Lite models.
                    this.Width = this.Width * MainWindow.ScaleRate;
                    this.Top = 0;
                    this.Left = 0;
                }

                LoadingWindow_Close();

                if (_pAppClose)
                {
                    try
                    {
                        System.Environment.Exit(0);
                    }
                    catch (Exception) { }
                    return;
                }

                // Only a startup that reaches this point puts the window in the taskbar.
                ShowInTaskbar = true;
            }
            catch { }
        }

        /// <summary>
        /// Fires once the native handle exists, before Loaded, and the hook sends this window's
        /// messages to MessageProc. The null checks create the mask and setting views only once,
        /// and the setting view is given the same mask instance that is added to gd_Mask.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            g_Hwnd = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(g_Hwnd).AddHook(new HwndSourceHook(MessageProc));

            try
            {
                if (this._pMaskWindow == null)
                    this._pMaskWindow = new MaskUI();
                if (this._pSettingWindow == null)
                    this._pSettingWindow = new SettingUI(_pMaskWindow);
                this.gd_Settings.Children.Add(this._pSettingWindow);
                this.gd_Mask.Children.Add(this._pMaskWindow);
            } catch {}
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // A maximize is turned back into Normal, so the window keeps its set size.
            if (WindowState.Maximized == this.WindowState)
            {
                this.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Returns zero and leaves handled false for every message, so WPF still processes each
        /// one.
        /// </summary>
        private IntPtr MessageProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case MSG_SMART_SHOW:
                    {
                        // Only wParam 1 restores and shows the window; any other value does
                        // nothing.
                        if (wParam.ToInt32() == 1)
                        {
                            WindowState = WindowState.Normal;
                            this.Show();
                        }
                    }
                    break;
                case MSG_Tray_CLOSE:
                    {
                        // Updates Smart Control's pair status and closes its child windows, but
                        // leaves this window open.
                        SmartControlManager.Instance.UpdatePairStatus(true);
                        SmartControlManager.Instance.CloseAllChildWindow();
                    }
                    break;
                case MSG_Tray_QUIT:
                    {
                        // Closes the child windows first, then this window, then ends the process
                        // with code 0.
                        SmartControlManager.Instance.CloseAllChildWindow();
                        Close();
                        Environment.Exit(0);
                    }
                    break;
                default:
                    break;
            }
            return IntPtr.Zero;
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            AlririoDriveManager.Instance.Release();
            this.Close();
        }

        private void btn_Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void btn_Setting_Click(object sender, RoutedEventArgs e)
        {
            // Shows the setting view and the mask together, and marks the setting button as the
            // default while they are shown.
            this._pSettingWindow.Show();
            this._pMaskWindow.Show();
            this.btn_Setting.IsDefault = true;
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // WPF requires the left mouse button to be pressed when DragMove is called; this
            // handler is wired to that event.
            this.DragMove();
        }

        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this._pSettingWindow.IsVisible)
                {
                    // The cursor position is in screen pixels. PointFromScreen turns it into
                    // gd_Settings coordinates, so a point outside 0 to Width and 0 to Height lies
                    // outside the settings grid.
                    var pPoint = new System.Windows.Point(System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y);
                    pPoint = gd_Settings.PointFromScreen(pPoint);
                    if (pPoint.X < 0 || pPoint.Y < 0 || pPoint.X > gd_Settings.Width || pPoint.Y > gd_Settings.Height)
                    {
                        this._pSettingWindow.Show();
                        this._pMaskWindow.Show();
                        this.btn_Setting.IsDefault = false;
                    }
                }
            }
            catch { }
        }

        #region PipeServer declare
        /// <summary>
        /// Runs on a pool thread. Built-in Users get read and write access, and Administrators get
        /// full control. The name ends with this process's session id, so each session has its own
        /// portal pipe, for example DorrilixSuitePortal_1 in session 1. The pipe allows a single
        /// instance, uses message mode and 1024-byte buffers. BeginWaitForConnection returns at
        /// once, and WaitForConnectionCallBack serves each client.
        /// </summary>
        private void NamePipeServer()
        {
            var users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            var administrators = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

            var pipeSecurity = new PipeSecurity();
            pipeSecurity.AddAccessRule(new PipeAccessRule(users, PipeAccessRights.ReadWrite, AccessControlType.Allow));
            pipeSecurity.AddAccessRule(new PipeAccessRule(administrators, PipeAccessRights.FullControl, AccessControlType.Allow));
            
            string _pNamePipeKey = SettingCommon.NAMEPIPE_KEY + "_" + Process.GetCurrentProcess().SessionId;
            
            var namedPipeServerStream = new NamedPipeServerStream(
                _pNamePipeKey,
                PipeDirection.InOut,
                1,
                PipeTransmissionMode.Message,
                PipeOptions.Asynchronous,
                1024,
                1024,
                pipeSecurity);

            try
            {
                namedPipeServerStream.BeginWaitForConnection(
                    new AsyncCallback(WaitForConnectionCallBack), namedPipeServerStream);
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// Serves one client per connection: it reads one command block, forwards it when it is in
        /// range, disconnects and waits again. Because the pipe allows one instance, clients are
        /// served one at a time.
        /// </summary>
        private void WaitForConnectionCallBack(IAsyncResult iar)
        {
            try
            {
                var command = new NAMEDPIPE_COMMAND();
                // The block size is the marshalled size of the struct: two Int32 fields plus 1024
                // UTF-16 characters, which is 8 + 2048 = 2056 bytes.
                var block = new Byte[Marshal.SizeOf(command)];
                NamedPipeServerStream namedPipeServerStream = (NamedPipeServerStream)iar.AsyncState;
                namedPipeServerStream.EndWaitForConnection(iar);
                // A single Read fills the block. Bytes past what the client sent stay zero, so a
                // short message leaves an empty tail in the struct.
                namedPipeServerStream.Read(block, 0, block.Length);
                command = BytesToStruct<NAMEDPIPE_COMMAND>(block);
                block = null;

                try
                {
                    // Both bounds are excluded, so 1001 to 2999 pass, which covers the service
                    // codes such as 1001 for device status. Codes of 3000 and above are not
                    // forwarded.
                    if (command.Command > 1000 && command.Command < 3000)
                    {
                        SmartControlManager.Instance.SendNamePIPEData(command);
                    }
                }
                catch { }
                
                // Disconnect frees the single instance for the next client, and the new
                // BeginWaitForConnection keeps the server listening. An exception earlier in the
                // outer block is logged and does both in the catch.
                namedPipeServerStream.Disconnect();
                namedPipeServerStream.BeginWaitForConnection(new AsyncCallback(WaitForConnectionCallBack), namedPipeServerStream);
            }
            catch (Exception ex)
            {
                Log.e("[MainWindow.WaitForConnectionCallBack] connection failed.", ex);
                try
                {
                    NamedPipeServerStream namedPipeServerStream = (NamedPipeServerStream)iar.AsyncState;
                    if (namedPipeServerStream.IsConnected)
                        namedPipeServerStream.Disconnect();
                    namedPipeServerStream.BeginWaitForConnection(new AsyncCallback(WaitForConnectionCallBack), namedPipeServerStream);
                }
                catch { }
            }
        }

        /// <summary>
        /// Copies the bytes into unmanaged memory and marshals them into T according to its layout
        /// attributes. The buffer is freed in finally whether or not marshalling throws. The array
        /// must be at least the marshalled size of T.
        /// </summary>
        internal static T BytesToStruct<T>(byte[] bytes)
        {
            var rawsize = bytes.Length;
            var buffer = Marshal.AllocHGlobal(rawsize);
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
        #endregion

        /// <summary>
        /// Converts the primary screen size and the design size from 96-dpi units to pixels using
        /// the horizontal DPI, then lowers ScaleRate by 0.1 until the scaled design fits. Example:
        /// on an 800 by 480 screen at 96 dpi, the height 504 exceeds 480, and at 0.9 the height is
        /// 453, so ScaleRate becomes 0.9. ScaleRate is not reset first, so a second call continues
        /// from the earlier value.
        /// </summary>
        public void DetermineScale()
        {
            try
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                {
                    double dpiX = g.DpiX;
                    int width = (int)(SystemParameters.PrimaryScreenWidth / 96 * dpiX);
                    int height = (int)(SystemParameters.PrimaryScreenHeight / 96 * dpiX);

                    int realWidth = (int)(WndWidth * dpiX / 96);
                    int realHeight = (int)(WndHeight * dpiX / 96);
                    while (realWidth > width || realHeight > height)
                    {
                        MainWindow.ScaleRate -= 0.1;
                        realWidth = (int)(WndWidth * MainWindow.ScaleRate * dpiX / 96);
                        realHeight = (int)(WndHeight * MainWindow.ScaleRate * dpiX / 96);
                    }
                }

                
            }
            catch { }
        }

        /// <summary>
        /// The first call reads the registry, and later calls return the cache. The cache is set to
        /// Normal before the read, so if Convert.ToInt32 throws on a non-numeric value, Normal
        /// stays cached. A value that converts to 1 selects the alternate theme; any other value,
        /// or none, leaves Normal.
        /// </summary>
        public static Theme GetTheme()
        {
            if (MainWindow.CurrentTheme != Theme.None)
                return MainWindow.CurrentTheme;
            MainWindow.CurrentTheme = Theme.Normal;

            object reg;

            // registery entry    
            string lmachine = "HKEY_LOCAL_MACHINE";
            string subkey1 = @"SOFTWARE\Wow6432Node\OEM\DorrilixSuite";
            string keyname = lmachine + "\\" + subkey1;
            // Registry.GetValue returns null both when the key is missing and when the value is
            // absent, so either case falls through to the second key.
            reg = Microsoft.Win32.Registry.GetValue(keyname, "Theme", null);
            if (reg != null)
            {
                if (Convert.ToInt32(reg) == 1)
                    MainWindow.CurrentTheme = Theme.HelloKitty;
            }
            else
            {
                string subkey2 = @"SOFTWARE\OEM\DorrilixSuite";
                keyname = lmachine + "\\" + subkey2;
                reg = Microsoft.Win32.Registry.GetValue(keyname, "Theme", null);
                if (reg != null)
                {
                    if (Convert.ToInt32(reg) == 1)
                        MainWindow.CurrentTheme = Theme.HelloKitty;
                }
            }

            return MainWindow.CurrentTheme;
        }

        /// <summary>
        /// ModelName is matched case-insensitively against s1-600, m1-601 and m2-601; any other
        /// value, or none, gives DorrilixOne. Key order and caching follow GetTheme.
        /// </summary>
        public static Model GetModel()
        {
            // Only a missing value on the Wow6432Node key moves the lookup to the second key. A
            // value that is present but matches none of the names stops there and leaves
            // DorrilixOne.
            if (MainWindow.CurrentModel != Model.None)
                return MainWindow.CurrentModel;

            MainWindow.CurrentModel = Model.DorrilixOne;

            object reg;
            // registery entry    
            string lmachine = "HKEY_LOCAL_MACHINE";
            string subkey1 = @"SOFTWARE\Wow6432Node\OEM\DorrilixSuite";
            string keyname = lmachine + "\\" + subkey1;
            reg = Microsoft.Win32.Registry.GetValue(keyname, "ModelName", null);
            if (reg != null)
            {
                if (Convert.ToString(reg).ToLower().CompareTo("s1-600") == 0)
                    MainWindow.CurrentModel = Model.Bianco;
                else if (Convert.ToString(reg).ToLower().CompareTo("m1-601") == 0)
                    MainWindow.CurrentModel = Model.Batman;
                else if (Convert.ToString(reg).ToLower().CompareTo("m2-601") == 0)
                    MainWindow.CurrentModel = Model.Superman;
            }
            else
            {
                string subkey2 = @"SOFTWARE\OEM\DorrilixSuite";
                keyname = lmachine + "\\" + subkey2;
                reg = Microsoft.Win32.Registry.GetValue(keyname, "ModelName", null);
                if (reg != null)
                {
                    if (Convert.ToString(reg).ToLower().CompareTo("s1-600") == 0)
                        MainWindow.CurrentModel = Model.Bianco;
                    else if (Convert.ToString(reg).ToLower().CompareTo("m1-601") == 0)
                        MainWindow.CurrentModel = Model.Batman;
                    else if (Convert.ToString(reg).ToLower().CompareTo("m2-601") == 0)
                        MainWindow.CurrentModel = Model.Superman;
                }
            }

            return MainWindow.CurrentModel;
        }
    }
}
