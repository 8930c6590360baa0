/*
 * Runs a WPF panel that shows the state of a paired remote device and of Bluetooth, rotates a set
 * of info tiles, and drives the pin-code pairing dialog. Status arrives as NAMEDPIPE_COMMAND
 * values through HandleNamePipeData, which routes each command to icon-style swaps, text fields,
 * the Bluetooth warning panel or the pin-code window, with UI work marshalled onto the dispatcher.
 * Bluetooth power and discoverability reports are accumulated in one shared BlueToothStatus and
 * turned into a single warning message, whose texts reach the view through the bound Warning and
 * Button properties. A three-second timer holds the warning back after the user asks to turn
 * Bluetooth on, and remote and pairing results are forwarded to the tray process over named pipes.
 * The constructor must build the localized strings before the tiles that display them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Timers;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace BellaTo
{
    public partial class SmartControlPlg : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the open pin-code dialog only while its modal ShowDialog call is running;
        /// PinCodeUpdate sets it back to null when the dialog closes, so non-null means a pairing
        /// prompt is on screen.
        /// </summary>
        private PinCodeWindow _pPincodeWindow = null;
        /// <summary>
        /// Pairing outcome for the current dialog: PinCodeUpdate resets it to false before showing
        /// the dialog, and UpdatePairStatus may set it to true while the dialog is open, which
        /// decides whether a cancel is sent and whether the process exits.
        /// </summary>
        private bool _bIsPairSuccess = false;
        /// <summary>
        /// Tiles in display order: first page, second page, then the QR-code tile, rebuilt by
        /// InitialTiles and handed to the ShiftTile rotator.
        /// </summary>
        private List<SmartControlPlgInfo> _lSCTiles = new List<SmartControlPlgInfo>();
        /// <summary>
        /// Rotator that cycles the tiles inside gd_InfoTile; the mouse and arrow handlers pause,
        /// resume and step it.
        /// </summary>
        private ShiftTile _pShiftTile = null;
        /// <summary>
        /// Accumulates the last reported Bluetooth power and discoverability values across separate
        /// pipe commands, since each command carries only one of the two.
        /// </summary>
        private BlueToothStatus _pBTStatus = new BlueToothStatus();

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged so the bindings on the warning texts refresh; a copy of the
        /// handler is not taken, so it is read twice.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The warning message currently loaded into the panel; none means no message has been set
        /// yet, which OnTimedEvent uses to skip showing an empty panel.
        /// </summary>
        private BlueToothStatus._BT_MESSAGE_TYPE_ _currentmsg = BlueToothStatus._BT_MESSAGE_TYPE_.none;
        public BlueToothStatus._BT_MESSAGE_TYPE_ CurrentMsg
        {
            get { return _currentmsg; }
            set { _currentmsg = value; }
        }

        private string _warningtext;
        private string _warningtitle;
        private string _buttonagreetext;
        private string _buttoncanceltext;
        /// <summary>
        /// Timer started when the user asks to turn Bluetooth on from the both-off state; while it
        /// is enabled ModifyStatusValue does not reshow the warning, and when it elapses
        /// OnTimedEvent shows it if still needed.
        /// </summary>
        private System.Timers.Timer WaitingBTon;
        /// <summary>
        /// Builds strings first, then tiles, then the visibility of tile and info icons, and
        /// finally applies theme and model styles to arrows, buttons, logo and title bar.
        /// </summary>
        public SmartControlPlg()
        {
            InitializeComponent();
            //  Style MUI
            {
                // InitMUI fills the page-text fields that InitialTiles passes to each tile, so
                // this order must be kept.
                InitMUI();
                InitialTiles();
                UpdateUI();
            }

            //  Remote Device
            {
                // Binding to itself lets the XAML read WarningString, WarningTitle and the button
                // texts directly from this control.
                this.DataContext = this;
                // The setter takes a resource key, not display text, and stores the looked-up
                // localized string.
                ButtonCancelString = "MUI_Cancel";

                // 3000 ms interval; the handler disables the timer on its first tick, so it acts
                // as a one-shot delay.
                WaitingBTon = new System.Timers.Timer(3000);
                // Elapsed fires on a thread-pool thread, so the handler receives the control and
                // uses its dispatcher for all UI access.
                WaitingBTon.Elapsed += delegate(object sender, ElapsedEventArgs e) { OnTimedEvent(sender, e, this); };
                
                strModuleName.Text = SettingCommon.MODELNAME;

                // The theme picks the pink or default style set for arrows, close icon, logo,
                // buttons and the title bar colour.
                Theme theme = MainWindow.GetTheme();
                if (theme == Theme.HelloKitty)
                {
                    img_Right.Style = (Style)Application.Current.FindResource("SmartControlTileRightArrow_pink");
                    img_Left.Style = (Style)Application.Current.FindResource("SmartControlTileLeftArrow_pink");
                    img_CloseS.Style = (Style)Application.Current.FindResource("CloseWindowSmall_Pink");
                    img_DorrilixLogo.Style = (Style)Application.Current.FindResource("Dorrilix_HelloKitty_off");
                    btn_Cancel.Style = (Style)Application.Current.FindResource("StyleBtnGeneral_HelloKitty");
                    btn_TurnOnBT.Style = (Style)Application.Current.FindResource("StyleBtnGeneral_HelloKitty");               
                    gd_Title.Background = new SolidColorBrush(Color.FromRgb(244, 156, 195));
                }
                else
                {
                    img_Right.Style = (Style)Application.Current.FindResource("SmartControlTileRightArrow");
                    img_Left.Style = (Style)Application.Current.FindResource("SmartControlTileLeftArrow");
                    img_CloseS.Style = (Style)Application.Current.FindResource("CloseWindowSmall");
                    img_DorrilixLogo.Style = (Style)Application.Current.FindResource("Dorrilix_off");
                    btn_Cancel.Style = (Style)Application.Current.FindResource("StyleBtnGeneral");
                    btn_TurnOnBT.Style = (Style)Application.Current.FindResource("StyleBtnGeneral");
                    gd_Title.Background = new SolidColorBrush(Color.FromRgb(133, 179, 63));
                }

                // Runs after the theme block, so for the listed models the model-specific logo
                // style replaces whichever theme logo was set above.
                switch (MainWindow.GetModel())
                {
                    case Model.Batman:
                    case Model.Superman:
                        img_DorrilixLogo.Style = (Style)Application.Current.FindResource("Dorrilix_Batman_off");
                        break;
                    case Model.Bianco:
                        img_DorrilixLogo.Style = (Style)Application.Current.FindResource("Dorrilix_Bianco_off");
                        break;
                    default:
                        break;
                }
            }

        }

        /// <summary>
        /// Timer callback that shows the Bluetooth warning once the grace period after a turn-on
        /// request has passed without Bluetooth becoming fully ready.
        /// </summary>
        private static void OnTimedEvent(Object source, ElapsedEventArgs e, SmartControlPlg handle)
        {
            // Invoke is synchronous, so the timer thread waits until the UI thread has finished
            // this block.
            handle.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            // Shows the panel only when it is hidden and a message has been
                            // loaded; if both states became on in time, ModifyStatusValue has
                            // already disabled the timer and collapsed the panel.
                            if (!handle.gd_BTMsg.IsVisible
                            && handle.CurrentMsg != BlueToothStatus._BT_MESSAGE_TYPE_.none)
                            {
                                // Closing the modal pin-code dialog ends the ShowDialog call in
                                // PinCodeUpdate, which then runs its cancel and exit checks.
                                if (handle._pPincodeWindow != null)
                                {
                                    handle._pPincodeWindow.Close();
                                }
                                // Setting Topmost true then false brings the main window to the
                                // front without leaving it pinned above other windows.
                                Application.Current.MainWindow.Topmost = true;
                                Application.Current.MainWindow.Topmost = false;

                                handle.gd_BTMsg.Visibility = System.Windows.Visibility.Visible; ;
                            }
                            // Disabling here turns the auto-resetting timer into a single
                            // three-second delay per turn-on request.
                            handle.WaitingBTon.Enabled = false;
                        }
                    )
                );
        }

        /// <summary>
        /// Takes a resource key, looks up the localized text and substitutes the model and
        /// application names into its placeholders before notifying the binding.
        /// </summary>
        public string WarningString
        {
            get
            {
                return _warningtext;
            }
            set
            {
                _warningtext = Application.Current.FindResource(value) as string;
                _warningtext = _warningtext.Replace("%Dorrilix One%", SettingCommon.MODELNAME);
                // The application-name placeholder is replaced only when found, using a
                // case-insensitive search.
                if (_warningtext.IndexOf("%AppName%", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    _warningtext = _warningtext.Replace("%AppName%", SettingCommon.APPLICATIONNAME);
                }
                OnPropertyChanged("WarningString");
            }
        }
        /// <summary>
        /// Like WarningString, the value assigned is a resource key and the stored value is its
        /// localized text.
        /// </summary>
        public string WarningTitle
        {
            get
            {
                return _warningtitle;
            }
            set
            {
                _warningtitle = Application.Current.FindResource(value) as string;
                OnPropertyChanged("WarningTitle");
            }
        }
        /// <summary>
        /// Text of the action button in the Bluetooth panel, set from a resource key by
        /// SetMsgContent.
        /// </summary>
        public string ButtonAgreeString
        {
            get
            {
                return _buttonagreetext;
            }
            set
            {
                _buttonagreetext = Application.Current.FindResource(value) as string;
                OnPropertyChanged("ButtonAgreeString");
            }
        }
        /// <summary>
        /// Text of the cancel button; set once in the constructor from a resource key.
        /// </summary>
        public string ButtonCancelString
        {
            get
            {
                return _buttoncanceltext;
            }
            set
            {
                _buttoncanceltext = Application.Current.FindResource(value) as string;
                OnPropertyChanged("ButtonCancelString");
            }
        }

        /// <summary>
        /// Localized tile and status texts filled by InitMUI; the page texts are read by
        /// InitialTiles and the two status texts by UpdateInfo.
        /// </summary>
        private string _strMUISCPage1 = string.Empty;
        private string _strMUISCPage2 = string.Empty;
        private string _strMUISCPage3 = string.Empty;
        private string _strDisconnected = string.Empty;
        private string _strConnected = string.Empty;

        /// <summary>
        /// Loads localized strings for the title, connection status and the three tile pages; any
        /// failure is swallowed, leaving later fields empty.
        /// </summary>
        public void InitMUI()
        {
            try
            {
                //  Plugin page title
                string strMUISCPageTitle = "MUI_Mobile";
                string strMUISmartControlPageTitle = Application.Current.FindResource(strMUISCPageTitle) as string;
                // The title is the application name followed by the localized page title,
                // separated by a space.
                this.tb_Title.Text = (SettingCommon.APPLICATIONNAME + " " + strMUISmartControlPageTitle );
                _strConnected = Application.Current.FindResource("MUI_Connected") as string;
                _strDisconnected = Application.Current.FindResource("MUI_Disconnected") as string;

                //  Smart Control Tiles
                //  #CS1
                _strMUISCPage1 = Application.Current.FindResource("MUI_SCPage1") as string;
                // Page one and page two texts get the model name substituted, page three gets the
                // application name.
                _strMUISCPage1 = _strMUISCPage1.Replace("%Dorrilix One%", SettingCommon.MODELNAME);

                //  #CS2
                _strMUISCPage2 = Application.Current.FindResource("MUI_SCPage2") as string;
                _strMUISCPage2 = _strMUISCPage2.Replace("%Dorrilix One%", SettingCommon.MODELNAME);

                //  # CQ3
                _strMUISCPage3 = Application.Current.FindResource("MUI_SCPage3") as string;
                _strMUISCPage3 = _strMUISCPage3.Replace("%AppName%", SettingCommon.APPLICATIONNAME);
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds the tile list for the current theme and model, adds the region-specific QR
        /// tile, then starts rotation; any exception leaves the list as far as it got.
        /// </summary>
        private void InitialTiles()
        {
            try
            {      
                // Clearing first means repeated calls do not duplicate tiles.
                _lSCTiles.Clear();
                //  Main Tiles
                if (MainWindow.GetTheme() == Theme.HelloKitty)
                {
                    _lSCTiles.Add(new SmartControlPlgInfo(_strMUISCPage1, "SmartControlTile1_HelloKitty", SmartControlManager.SmartControlTiles.FirstPage, this));
                    _lSCTiles.Add(new SmartControlPlgInfo(_strMUISCPage2, "SmartControlTile2_HelloKitty", SmartControlManager.SmartControlTiles.SecondPage, this));
                }
                else
                {
                    switch (MainWindow.GetModel())
                    {
                        case Model.Batman:
                        case Model.Superman:
                            _lSCTiles.Add(new SmartControlPlgInfo(_strMUISCPage1, "SmartControlTile1_Batman", SmartControlManager.SmartControlTiles.FirstPage, this));
                            _lSCTiles.Add(new SmartControlPlgInfo(_strMUISCPage2, "SmartControlTile2_Batman", SmartControlManager.SmartControlTiles.SecondPage, this));
                            break;
                        case Model.Bianco:
                            _lSCTiles.Add(new SmartControlPlgInfo(_strMUISCPage1, "SmartControlTile1_Bianco", SmartControlManager.SmartControlTiles.FirstPage, this));
                            _lSCTiles.Add(new SmartControlPlgInfo(_strMUISCPage2, "SmartControlTile2_Bianco", SmartControlManager.SmartControlTiles.SecondPage, this));
                            break;
                        default:
                            _lSCTiles.Add(new SmartControlPlgInfo(_strMUISCPage1, "SmartControlTile1", SmartControlManager.SmartControlTiles.FirstPage, this));
                            _lSCTiles.Add(new SmartControlPlgInfo(_strMUISCPage2, "SmartControlTile2", SmartControlManager.SmartControlTiles.SecondPage, this));
                            break;
                    }               
                }
               
                //  QR CODE
                if (String.Equals(RegionInfo.CurrentRegion.ThreeLetterISORegionName.ToUpper(), "CHN"))
                {
                    // Current region with three-letter code CHN gets its own QR-code style; every
                    // other region uses the default one.
                    _lSCTiles.Add(new SmartControlPlgInfo(_strMUISCPage3, "StyleQRCode_China", SmartControlManager.SmartControlTiles.QRCode, this));
                }
                else
                {
                    _lSCTiles.Add(new SmartControlPlgInfo(_strMUISCPage3, "StyleQRCode", SmartControlManager.SmartControlTiles.QRCode, this));
                }
                
                // The first tile is placed in the grid, but StartShiftTile clears the grid again
                // before handing it to the rotator.
                this.gd_InfoTile.Children.Add(_lSCTiles[0]);
                UpdateUI();
                StartShiftTile();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shows the tile area with a close icon when no database file exists, and collapses it
        /// with an info icon when one does; exactly one of the two icons is left visible.
        /// </summary>
        private void UpdateUI()
        {
            try
            {
                bool isDatabaseExisted = CheckDatabaseExist();
                // A present database file is taken as a set-up install, so the introduction tiles
                // start hidden and can be opened through the info icon.
                if (isDatabaseExisted == true)
                {
                    this.gd_InfoTile.Visibility = System.Windows.Visibility.Collapsed;
                    this.img_InfoS.Visibility = System.Windows.Visibility.Visible;
                    this.img_CloseS.Visibility = System.Windows.Visibility.Collapsed;

                }
                else
                {
                    this.gd_InfoTile.Visibility = System.Windows.Visibility.Visible;
                    this.img_InfoS.Visibility = System.Windows.Visibility.Collapsed;
                    this.img_CloseS.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch { }
        }

        /// <summary>
        /// Replaces any previous rotator with a new one bound to gd_InfoTile, loads all tiles in
        /// list order and starts cycling.
        /// </summary>
        public void StartShiftTile()
        {
            try
            {
                // The grid is emptied so the rotator starts from a grid holding only what it adds.
                this.gd_InfoTile.Children.Clear();
                _pShiftTile = new ShiftTile();

                Theme theme = MainWindow.GetTheme();
                if (theme == Theme.HelloKitty)
                {
                    // Initialized with a one-second and a five-second span and the style name of
                    // the active page indicator, pink for the pink theme.
                    _pShiftTile.Initialize(this.gd_InfoTile, new TimeSpan(0, 0, 0, 1), new TimeSpan(0, 0, 5), "img_PageOn_Pink");
                }
                else
                {
                    _pShiftTile.Initialize(this.gd_InfoTile, new TimeSpan(0, 0, 0, 1), new TimeSpan(0, 0, 5), "img_PageOn");
                }
                
                foreach (SmartControlPlgInfo loop_tile in _lSCTiles)
                {
                    _pShiftTile.Add(loop_tile);
                }
                _pShiftTile.StartTileShift();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reports whether database.xml exists under the machine-wide application data folder; any
        /// exception counts as not existing.
        /// </summary>
        private bool CheckDatabaseExist()
        {
            try
            {
                string _strdbfilepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Alririo\\Dorrilix Suite\\Database\\database.xml"); ;

                if (File.Exists(_strdbfilepath))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Called with the pairing result; on success it records the flag the open pin-code dialog
        /// checks and pushes a connected status through UpdateInfo.
        /// </summary>
        public void UpdatePairStatus(bool isSuccess)
        {
            _bIsPairSuccess = isSuccess;

            // A failure only records the flag; the disconnected path is left to the dialog-close
            // handling in PinCodeUpdate.
            if (isSuccess == true)
            {
                NAMEDPIPE_COMMAND cmd = new NAMEDPIPE_COMMAND();
                cmd.Data = "true";
                UpdateInfo(cmd);
            }
        }

        /// <summary>
        /// Swaps the visibility of the close and info icons; because UpdateUI leaves them opposite,
        /// the swap keeps exactly one visible.
        /// </summary>
        private void ExchangeButtonVisibility()
        {
            this.Dispatcher.Invoke(
                new Action(() =>
                {
                    try
                    {
                        System.Windows.Visibility hold = this.img_CloseS.Visibility;
                        this.img_CloseS.Visibility = this.img_InfoS.Visibility;
                        this.img_InfoS.Visibility = hold;
                    }
                    catch { }
                }
                    )
                );
        }
        /// <summary>
        /// Pops the tile area in by scaling from 0 to 1, or shrinks it from 1 to 0, over 0.3
        /// seconds; hiding leaves it visible but scaled to nothing.
        /// </summary>
        public void SetTileVisibility(bool isVisible)
        {
            this.Dispatcher.Invoke(
                new Action(() =>
                {
                    if (isVisible == true)
                    {
                        this.gd_InfoTile.Visibility = System.Windows.Visibility.Visible;
                        // The same animation drives both ScaleX and ScaleY so the tile grows
                        // uniformly; 100 / 100.0 is 1.0, full size.
                        DoubleAnimation _popup = new DoubleAnimation();
                        _popup.BeginTime = TimeSpan.FromSeconds(0.0);
                        _popup.Duration = TimeSpan.FromSeconds(0.3);
                        _popup.From = 0;
                        _popup.To = 100 / 100.0;
                        this.TutorialScale.BeginAnimation(ScaleTransform.ScaleXProperty, _popup);
                        this.TutorialScale.BeginAnimation(ScaleTransform.ScaleYProperty, _popup);
                    }
                    else
                    {
                        // 0 / 100.0 is 0.0, so the tile shrinks to nothing while its Visibility
                        // stays unchanged.
                        DoubleAnimation _popup = new DoubleAnimation();
                        _popup.BeginTime = TimeSpan.FromSeconds(0.0);
                        _popup.Duration = TimeSpan.FromSeconds(0.3);
                        _popup.From = 1;
                        _popup.To = 0 / 100.0;
                        this.TutorialScale.BeginAnimation(ScaleTransform.ScaleXProperty, _popup);
                        this.TutorialScale.BeginAnimation(ScaleTransform.ScaleYProperty, _popup);
                    }
                }
                    )
                );
        }

        /// <summary>
        /// Loads the texts and layout for a warning type and returns true only when the type
        /// differs from the current one, so callers can tell a new message from a repeat.
        /// </summary>
        bool SetMsgContent(BlueToothStatus._BT_MESSAGE_TYPE_ type)
        {
            bool ret = true;
            // Reporting the same type again changes nothing, which keeps an already dismissed
            // panel from being reopened by duplicate reports.
            if (this.CurrentMsg != type)
            {
                this.CurrentMsg = type;
                // Thickness is a struct, so the copy is edited and assigned back for the margin
                // change to take effect.
                Thickness margin = this.btn_TurnOnBT.Margin;
                switch (type)
                {
                    case BlueToothStatus._BT_MESSAGE_TYPE_.discover_off:
                        WarningString = "MUI_BTInvisibleDesc";
                        WarningTitle = "MUI_BTInvisible";
                        ButtonAgreeString = "MUI_MakeVisible";
                        // With the cancel button shown, the action button sits 9 units from the
                        // right; when cancel is collapsed it moves to 55.
                        margin.Right = 9;
                        this.btn_TurnOnBT.Margin = margin;
                        this.btn_Cancel.Visibility = Visibility.Visible;
                        break;
                    case BlueToothStatus._BT_MESSAGE_TYPE_.bt_off:
                        WarningString = "MUI_BTRequiredDesc2";
                        WarningTitle = "MUI_BTRequired";
                        ButtonAgreeString = "MUI_TurnOn";
                        // Bluetooth off leaves no cancel choice; the user can only turn it on.
                        margin.Right = 55;
                        this.btn_TurnOnBT.Margin = margin;
                        this.btn_Cancel.Visibility = Visibility.Collapsed;
                        break;
                    case BlueToothStatus._BT_MESSAGE_TYPE_.both_off:
                        WarningString = "MUI_BTRequiredDesc1";
                        WarningTitle = "MUI_BTRequired";
                        ButtonAgreeString = "MUI_TurnOn";
                        margin.Right = 55;
                        this.btn_TurnOnBT.Margin = margin;
                        this.btn_Cancel.Visibility = Visibility.Collapsed;
                        break;
                    default: break;
                }
            }
            else
            {
                // Same type as before: nothing is reloaded and the caller sees false.
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Sets the image to the resource style named with suffix _on when the value equals "true"
        /// in any case, or _off otherwise, and returns whether it was on.
        /// </summary>
        private Boolean ModifyStatusValue(Image _Imageobject, String _strNamepipeGetValue, String _strResourceName)
        {
            Boolean _bModifyValue = true;

            // Invoke is synchronous, so the flag is assigned before the method returns even when
            // called from a pipe thread.
            Application.Current.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            // Example: "TRUE" with Remote selects the Remote_on style and returns
                            // true; "false", "NULL" or any other text selects Remote_off and
                            // returns false.
                            if (String.Compare(_strNamepipeGetValue, "true", true) == 0)
                            {
                                try { _Imageobject.Style = (Style)this.FindResource(_strResourceName + "_on"); }
                                catch { }
                                _bModifyValue = true;
                            }
                            else
                            {
                                try { _Imageobject.Style = (Style)this.FindResource(_strResourceName + "_off"); }
                                catch { }
                                _bModifyValue = false;
                            }
                        }
                        )
                    );

            return _bModifyValue;
        }

        /// <summary>
        /// Folds one Bluetooth report into the shared status, picks the matching warning message,
        /// and shows or hides the warning panel, with the first complete pair of reports only
        /// recorded.
        /// </summary>
        private Boolean ModifyStatusValue(NAMEDPIPE_COMMAND infodata)
        {
            Boolean _bModifyValue = true;

            Application.Current.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            // Power is on only for "true" and discoverability only for "on", both
                            // case-insensitive; any other value counts as off.
                            if (infodata.Command == SettingCommon._iBluetoothStatus)
                            {
                                if (String.Compare(infodata.Data, "true", true) == 0)
                                {
                                    _pBTStatus.EnabledStatus = 1;
                                }
                                else
                                {
                                    _pBTStatus.EnabledStatus = 0;
                                }
                            }
                            else if (infodata.Command == SettingCommon._iBluetoothDiscoverableStatus)
                            {
                                if (String.Compare(infodata.Data, "on", true) == 0)
                                {
                                    _pBTStatus.DiscoverStatus = 1;
                                }
                                else
                                {
                                    _pBTStatus.DiscoverStatus = 0;
                                }
                            }

                            // The code treats -1 as not yet reported; once both values are known
                            // the first-run flag clears and the method returns false for that
                            // call.
                            if (_pBTStatus._FirstRun && _pBTStatus.EnabledStatus != -1 && _pBTStatus.DiscoverStatus != -1)
                            {
                                _pBTStatus._FirstRun = false;
                                _bModifyValue = false;
                            }

                            // Runs in the same call that cleared the first-run flag, so the first
                            // complete pair of reports is evaluated at once.
                            if (!_pBTStatus._FirstRun)
                            {
                                // Example: power 0 and discoverable 1 selects bt_off; power 1 and
                                // discoverable 0 selects discover_off; both 1 selects both_on,
                                // which hides the panel.
                                bool repeat = false;
                                if (_pBTStatus.EnabledStatus == 0 && _pBTStatus.DiscoverStatus == 0)
                                {
                                    repeat = SetMsgContent(BlueToothStatus._BT_MESSAGE_TYPE_.both_off);
                                }
                                else if (_pBTStatus.EnabledStatus == 0)
                                {
                                    repeat = SetMsgContent(BlueToothStatus._BT_MESSAGE_TYPE_.bt_off);
                                }
                                else if (_pBTStatus.DiscoverStatus == 0)
                                {
                                    repeat = SetMsgContent(BlueToothStatus._BT_MESSAGE_TYPE_.discover_off);
                                }
                                else if (_pBTStatus.EnabledStatus == 1 && _pBTStatus.DiscoverStatus == 1)
                                {
                                    repeat = SetMsgContent(BlueToothStatus._BT_MESSAGE_TYPE_.both_on);
                                }

                                LogDebug.Log.i("[SmartControlPlg.ModifyStatusValue] BT status: " + _pBTStatus.EnabledStatus + " ; BT discovery status: " + _pBTStatus.DiscoverStatus);
                                // Fully on hides the warning and cancels any pending turn-on
                                // delay.
                                if (_pBTStatus.EnabledStatus == 1 && _pBTStatus.DiscoverStatus == 1)
                                {
                                    this.gd_BTMsg.Visibility = System.Windows.Visibility.Collapsed;
                                    WaitingBTon.Enabled = false;
                                }
                                else if (!WaitingBTon.Enabled)
                                {
                                    // While the turn-on delay runs the panel stays hidden;
                                    // otherwise it is shown only for a newly chosen message.
                                    // Example: from both_off the user clicks turn on, power then
                                    // reports 1 with discoverable 0, and discover_off is chosen
                                    // but waits three seconds for discoverability.
                                    if (repeat && !this.gd_BTMsg.IsVisible)
                                    {
                                        // Closing the dialog ends its ShowDialog call, which then
                                        // sends the pairing cancel and may exit the process.
                                        if (this._pPincodeWindow != null)
                                        {
                                            this._pPincodeWindow.Close();
                                        }
                                        Application.Current.MainWindow.Topmost = true;
                                        Application.Current.MainWindow.Topmost = false;

                                        this.gd_BTMsg.Visibility = System.Windows.Visibility.Visible;
                                    }

                                }


                            }
                        }
                        )
                    );

            return _bModifyValue;
        }

        /// <summary>
        /// Updates the remote logo and sync icon from a remote status value, sets the connected or
        /// disconnected text and colour from the sync result, and forwards the raw value to the
        /// tray process.
        /// </summary>
        private void UpdateInfo(NAMEDPIPE_COMMAND infodata)
        {
            Boolean _bModifyValue = false;

            Theme theme = MainWindow.GetTheme();
            if (theme == Theme.HelloKitty)
            {
                // The logo result is not used; the sync icon result alone decides the connected
                // text below.
                this.ModifyStatusValue(this.img_RemoteLogo, infodata.Data, "Remote_HelloKitty");
                _bModifyValue = this.ModifyStatusValue(this.img_Sync, infodata.Data, "Connect_HelloKitty");
            }
            else
            {
                this.ModifyStatusValue(this.img_RemoteLogo, infodata.Data, "Remote");
                _bModifyValue = this.ModifyStatusValue(this.img_Sync, infodata.Data, "Connect");
            }

            // Disconnected also clears the remote device name and uses a dark grey; connected uses
            // the theme's accent colour.
            if (_bModifyValue == false)
            {
                Application.Current.Dispatcher.Invoke(
                new Action(() =>
                {
                    this.strRemoteDevice.Text = "";
                    this.tb_ConnectStatus.Text = _strDisconnected;
                    BrushConverter brush = new BrushConverter();
                    this.tb_ConnectStatus.Foreground = (Brush)brush.ConvertFrom("#414042");
                }
                    )
                );
            }
            else
            {
                Application.Current.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        this.tb_ConnectStatus.Text = _strConnected;

                        if (theme == Theme.HelloKitty)
                        {
                            BrushConverter brush = new BrushConverter();
                            this.tb_ConnectStatus.Foreground = (Brush)brush.ConvertFrom("#f49cc3");
                        }
                        else
                        {
                            BrushConverter brush = new BrushConverter();
                            this.tb_ConnectStatus.Foreground = (Brush)brush.ConvertFrom("#85b33f");
                        }
                    }
                        )
                    );
            }

            // The tray pipe name is the tray key plus the session id, for example the key followed
            // by _1 in session 1, so each user session reaches its own tray process.
            String strSendpath = SettingCommon.NAMEPIPE_TrayIconKEY + "_" + Process.GetCurrentProcess().SessionId;
            NamePipedSender.Instance.SendNamepipe(strSendpath, SettingCommon._TrayRemoteStatus, infodata.Data.ToString());
        }

        /// <summary>
        /// Entry point for pipe commands: each command id is routed to its own update, and any id
        /// not matched here is ignored.
        /// </summary>
        public void HandleNamePipeData(NAMEDPIPE_COMMAND infodata)
        {
            // The device status value drives the logo's on or off style, chosen by theme and
            // model.
            if (infodata.Command == SettingCommon._iDeviceStatus)
            {
                Theme theme = MainWindow.GetTheme();
                if (theme == Theme.HelloKitty)
                {
                    this.ModifyStatusValue(this.img_DorrilixLogo, infodata.Data, "Dorrilix_HelloKitty");
                }

                // For the listed models the model logo is applied after the pink one, so the model
                // style is the one left in place.
                switch (MainWindow.GetModel())
                {
                    case Model.Batman:
                    case Model.Superman:
                        this.ModifyStatusValue(this.img_DorrilixLogo, infodata.Data, "Dorrilix_Batman");
                        break;
                    case Model.Bianco:
                        this.ModifyStatusValue(this.img_DorrilixLogo, infodata.Data, "Dorrilix_Bianco");
                        break;
                    default:
                        // As in the constructor, the pink theme's logo set above is kept.
                        if (theme != Theme.HelloKitty)
                            this.ModifyStatusValue(this.img_DorrilixLogo, infodata.Data, "Dorrilix");
                        break;
                }
            }
            else if (infodata.Command == SettingCommon._iDeviceName)
            {
                // The literal text NULL, in any case, stands for no name and is shown as an empty
                // field.
                string strText = infodata.Data.ToString();

                if (strText.Equals("NULL", StringComparison.CurrentCultureIgnoreCase))
                {
                    strText = "";
                }

                Application.Current.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            this.strRavoName.Text = strText;
                        }
                        )
                     );
            }
            else if (infodata.Command == SettingCommon._iBluetoothStatus)
            {
                this.ModifyStatusValue(infodata);
            }
            else if (infodata.Command == SettingCommon._iBluetoothDiscoverableStatus)
            {
                this.ModifyStatusValue(infodata);
            }
            else if (infodata.Command == SettingCommon._iRemoteDeviceStatus)
            {
                this.UpdateInfo(infodata);
            }
            else if (infodata.Command == SettingCommon._iRemoteDeviceName)
            {
                // Remote device name updates run on the UI thread; a NULL value clears the field.
                Application.Current.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        if (String.Compare(infodata.Data.ToString(), "NULL", true) == 0)
                        {
                            this.strRemoteDevice.Text = "";
                        }
                        else
                        {
                            this.strRemoteDevice.Text = infodata.Data.ToString();
                        }
                    }
                        )
                    );
            }
            else if (infodata.Command == SettingCommon._iQRCodeInfo)
            {
                // SwitchToDesktop blocks until its helper exits, so the pin-code window appears
                // only after that step.
                SwitchToDesktop();
                this.PinCodeUpdate(infodata.Data.ToString());
            }
        }

        /// <summary>
        /// The first QR-code command after launch only marks the application as launched; later
        /// ones open the pin-code dialog or refresh the one already open.
        /// </summary>
        private void PinCodeUpdate(string _strPinCode)
        {
            if (!CheckEnvironment.Instance.GetAPPLaunchStatus()) //不發出PinCode 視窗
            {
                CheckEnvironment.Instance.SetAPPLaunchStatus(true);
            }
            else
            {
                // BeginInvoke queues the work, so a pipe thread is not held while the modal dialog
                // is open.
                Dispatcher UIOperator = this.Dispatcher;
                UIOperator.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            Application.Current.MainWindow.Topmost = true;
                            Application.Current.MainWindow.Topmost = false;

                            // Only one dialog exists at a time; a new code for an open dialog just
                            // updates it.
                            if (this._pPincodeWindow == null)
                            {
                                // Reset before showing so a result left from an earlier dialog
                                // cannot count as this pairing's success.
                                _bIsPairSuccess = false;
                                _pPincodeWindow = new PinCodeWindow("");
                                _pPincodeWindow.UpdatePinCode(_strPinCode);
                                _pPincodeWindow.SetPinCodeVisibility();
                                // ShowDialog blocks until the dialog closes; UpdatePairStatus may
                                // set the success flag in the meantime.
                                _pPincodeWindow.ShowDialog();

                                // A dialog closed without success tells the tray process that
                                // pairing was cancelled.
                                if (_bIsPairSuccess == false)
                                {
                                    String _strSendpath = SettingCommon.NAMEPIPE_TrayIconKEY + "_" + Process.GetCurrentProcess().SessionId;
                                    NamePipedSender.Instance.SendNamepipe(_strSendpath, SettingCommon._iPairing_Cancel, null);
                                }

                                // Cleared after the dialog closes so the next QR-code command
                                // opens a new one.
                                this._pPincodeWindow = null;

                                // Ends the whole process with code 0 after a successful pairing,
                                // or when this control is not visible at the time the dialog
                                // closes.
                                if (_bIsPairSuccess == true || this.Visibility != System.Windows.Visibility.Visible)
                                {
                                    // Exit after pairing succeeded or the control is no longer visible
                                    Environment.Exit(0);
                                }
                            }
                            else
                            {
                                // Restores a minimized dialog and raises it with the same Topmost
                                // toggle used for the main window.
                                this._pPincodeWindow.WindowState = WindowState.Normal;

                                _pPincodeWindow.Topmost = true;
                                _pPincodeWindow.Topmost = false;

                                _pPincodeWindow.UpdatePinCode(_strPinCode);
                            }

                        }
                        catch { }
                    }
                    ));
            }
        }

        /// <summary>
        /// Runs SwitchToDesktop.exe from the current working directory with a hidden window and
        /// waits for it to exit; any failure, such as the file being absent, is ignored.
        /// </summary>
        public void SwitchToDesktop()
        {
            try
            {
                string path = Environment.CurrentDirectory;               
                using (Process tmpProcess = new Process())
                {
                    tmpProcess.StartInfo.FileName = path + @"\SwitchToDesktop.exe";
                    tmpProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    tmpProcess.Start();
                    // The wait blocks the calling thread for as long as the helper runs.
                    tmpProcess.WaitForExit();
                }
            }
            catch { }
        }

        /// <summary>
        /// When the dialog is open and pairing has succeeded, starts the dialog's animation;
        /// otherwise does nothing.
        /// </summary>
        public void CloseAllChildWindow()
        {
            try
            {
                if (_pPincodeWindow != null)
                {
                    if (_bIsPairSuccess == true)
                    {
                        _pPincodeWindow.StartAnimation();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the control itself as its UI object.
        /// </summary>
        public Object GetUIComponent()
        {
            return this;
        }

        public void Release()
        {

        }

        /// <summary>
        /// For a UI culture whose parent is Arabic the layout flips to right-to-left and the logo
        /// margin moves to the right side.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            string FullName = CultureInfo.CurrentUICulture.Parent.Name;
            if (FullName.ToUpper() == "AR")
            {
                FlowDirection = FlowDirection.RightToLeft;
                img_DorrilixLogo.Margin = new Thickness(0, 0, 12, 0);
            }
        }

        /// <summary>
        /// Opens the tile area with the pop-in animation and swaps the info icon for the close
        /// icon.
        /// </summary>
        private void img_InfoS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SetTileVisibility(true);
                this.ExchangeButtonVisibility();
            }
            catch { }
        }

        /// <summary>
        /// Hovering over the arrow area shows the arrows and pauses rotation so the tile stays put
        /// while the user reads or steps.
        /// </summary>
        private void gd_InfoArrow_MouseEnter(object sender, MouseEventArgs e)
        {
            this.gd_InfoArrow.Visibility = System.Windows.Visibility.Visible;
            this._pShiftTile.SuspendTileShift();
        }

        /// <summary>
        /// Leaving hides the arrows and resumes automatic rotation.
        /// </summary>
        private void gd_InfoArrow_MouseLeave(object sender, MouseEventArgs e)
        {
            this.gd_InfoArrow.Visibility = System.Windows.Visibility.Collapsed;
            this._pShiftTile.ContinueTileShift();
        }

        /// <summary>
        /// Steps the rotator one tile backward; the right arrow steps it forward.
        /// </summary>
        private void img_Left_Click(object sender, RoutedEventArgs e)
        {
            try { this._pShiftTile.MoveTileReverse(); }
            catch { }
        }

        private void img_Right_Click(object sender, RoutedEventArgs e)
        {
            try { this._pShiftTile.MoveTile(); }
            catch { }
        }

        /// <summary>
        /// Shrinks the tile area away and swaps the close icon back to the info icon.
        /// </summary>
        private void img_CloseS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SetTileVisibility(false);
                this.ExchangeButtonVisibility();
            }
            catch { }
        }

        /// <summary>
        /// Asks the service over its pipe to open Bluetooth and hides the warning; from the
        /// both-off state it also starts the three-second delay so the expected discover-off step
        /// does not flash the panel at once.
        /// </summary>
        private void btn_TurnOnBT_Click(object sender, RoutedEventArgs e)
        {
            if ( CurrentMsg == BlueToothStatus._BT_MESSAGE_TYPE_.both_off)
            {
                WaitingBTon.Enabled = true;
            }
            NamePipedSender.Instance.SendNamepipe(SettingCommon.NAMEPIPE_ServiceKEY, SettingCommon._iOpenBluetooth, null);
            this.gd_BTMsg.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Dismisses the warning only; CurrentMsg keeps its type, so the same report arriving again
        /// does not reopen the panel.
        /// </summary>
        private void btn_CancelOnBT_Click(object sender, RoutedEventArgs e)
        {
            this.gd_BTMsg.Visibility = System.Windows.Visibility.Collapsed;
        }

    }
}
