/*
 * Shows a clickable tile that either starts an installed application or opens a web page. Install
 * state comes from the HKLM Uninstall registry. Exists_APP finds the GUID's key, then Get_EXE_Path
 * turns that key's DisplayIcon or InstallLocation value into an executable path, and Exists_APP
 * stores that path and its folder in fields. The constructor picks the on or off icon from that
 * result and also reads the page URL from the registry. Each left click re-runs Exists_APP and
 * compares the result with execute_flag to catch an install or removal since the last check; it
 * then restyles the tile if needed and launches the exe or the URL.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Threading;
using LogDebug;
using System.Windows.Controls.Primitives;
using System.IO;
namespace BellaTo
{
    /// <summary>
    /// Interaction logic for APPLanchPlg.xaml
    /// </summary>
    public partial class APPLanchPlg : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Selects the branch taken in Get_EXE_Path. The click handler can switch it between
        /// abMedia and abMusic, so later path lookups follow the new value.
        /// </summary>
        private DorrilixSuitePlugin.PluginType _enPlgType;
        private string _strTitle;
        private string _styIconImage;
        /// <summary>
        /// True while the icon shows the on style. The click handler compares it with the current
        /// install state to detect a change since the tile was last checked.
        /// </summary>
        private bool execute_flag;
        private string Program_GUID;
        private string Program_GUID2;
        private string execute_URL;
        /// <summary>
        /// Uninstall root (native or Wow6432Node) under which Exists_APP last found a GUID.
        /// Get_EXE_Path reads it, so it must be set before that call.
        /// </summary>
        private string keyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// Exists_APP writes execute_Path only once the GUID's registry key is found, and
        /// execute_Folder only once that file exists. Otherwise both keep their earlier values, and
        /// the click handler launches whatever they hold.
        /// </summary>
        private string execute_Path = "";
        private string execute_Folder = "";
        private Brush bg_color;

        /// <summary>
        /// String title: The name of plugin
        /// Brush: The backgound color of plugin
        /// Iconimg: The string of plugin whole name and it will change by execute flag. The flag is 'on' that means the plugin will execute the installed application. The flag is 'off' that means the plugin will open the web browser
        /// GUID: The GUID of the plug-in application
        /// GUID2: A second GUID of the same plug-in application
        /// If no GUID exists, the tile will jump to the URL
        /// </summary>
        /// <param name="type"></param>
        /// <param name="title"></param>
        /// <param name="color"></param>
        /// <param name="iconImg"></param>
        /// <param name="GUID"></param>
        /// <param name="GUID2"></param>
        public APPLanchPlg(DorrilixSuitePlugin.PluginType type, string title, Brush color, string iconImg, string GUID, string GUID2 = null)
        {
            //set from info
            InitializeComponent();
            // Set before any Exists_APP call, because Exists_APP calls Get_EXE_Path, which
            // switches on this field.
            _enPlgType = type;
            // An abMedia tile falls back to the abMusic look and URL when the app is not found or
            // when its DisplayName is abmusic (GetDisplayName lowercases it).
            if (type == DorrilixSuitePlugin.PluginType.abMedia)
            {
                // Runs outside the try below, so an exception thrown here leaves the constructor;
                // the managers catch and log it.
                string displayname = GetDisplayName(GUID);
                if (Exists_APP(GUID) == false || displayname.CompareTo("abmusic") == 0)
                {
                    // Only the local type changes here. _enPlgType already holds abMedia, so this
                    // value affects just the URL switch below.
                    type = DorrilixSuitePlugin.PluginType.abMusic;
                    BrushConverter bc = new BrushConverter();
                    color = (Brush)bc.ConvertFromString("#FFF3991C");
                    iconImg = "Abmusic_";
                    title = "abMusic";
                }
            }

            _strTitle = title;
            _styIconImage = iconImg;
            gd_Title.Background = color;
            tb_Title.Text = title;
            bg_color = color;
            Program_GUID = GUID;
            Program_GUID2 = GUID2;

            // The || skips the second lookup when the first GUID is found, so execute_Path then
            // comes from the first GUID; otherwise the second call may overwrite it. A null GUID2
            // returns false without touching the fields.
            if (Exists_APP(Program_GUID) || Exists_APP(Program_GUID2) )
            {
                iconImg = iconImg + "on";
                img_Icon.Style = (Style)Application.Current.FindResource(iconImg);
                execute_flag = true;
            }
            else
            {
                iconImg = iconImg + "off";
                img_Icon.Style = (Style)Application.Current.FindResource(iconImg);
                execute_flag = false;
            }
            

            // Get the plugin webpage
            string uninstallkeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{CD0ADB6F-8605-4102-BD68-9A365A652446}";
            // Registry.GetValue needs the full path including the hive name, while OpenSubKey
            // below takes a path relative to LocalMachine.
            string regKeyPath = @"HKEY_LOCAL_MACHINE\" + uninstallkeyPath;
            try
            {
                // OpenSubKey returns null when the key is absent. GetValueNames then throws, the
                // empty catch swallows it, execute_URL stays null and nothing is logged.
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(uninstallkeyPath);
                switch (type)
                {
                    ///<summary>
                    ///Care Center
                    ///</summary>
                    case DorrilixSuitePlugin.PluginType.CareCenter:
                        // The name is checked first so that a missing value leaves execute_URL
                        // null instead of taking GetValue's default argument.
                        if (regKey.GetValueNames().Contains("ACCURL"))
                        {
                            execute_URL = Convert.ToString(Registry.GetValue(regKeyPath, "ACCURL", RegistryValueKind.String));  
                        }
                        break;
                    ///<summary>
                    ///Alririo Media and abMedia
                    ///</summary>
                    case DorrilixSuitePlugin.PluginType.abMedia:
                    case DorrilixSuitePlugin.PluginType.abMusic:
                        if (regKey.GetValueNames().Contains("MediaURL"))
                        {
                            execute_URL = Convert.ToString(Registry.GetValue(regKeyPath, "MediaURL", RegistryValueKind.String));
                        }
                        break;
                    ///<summary>
                    ///abPhoto and Alririo Photo
                    ///</summary>
                    case DorrilixSuitePlugin.PluginType.abPhoto:
                        if (regKey.GetValueNames().Contains("PhotoURL"))
                        {
                            execute_URL = Convert.ToString(Registry.GetValue(regKeyPath, "PhotoURL", RegistryValueKind.String));
                        }
                        break;
                    case DorrilixSuitePlugin.PluginType.RAIDSetup:
                        if (regKey.GetValueNames().Contains("RaidURL"))
                        {
                            execute_URL = Convert.ToString(Registry.GetValue(regKeyPath, "RaidURL", RegistryValueKind.String));
                        }
                        break;
                    // Types with no case of their own get a fixed home page.
                    default:
                        execute_URL = "http://www.vendor-home.example/ac/zh/TW/content/home";
                        break;
                }
                Log.i("[AppLaunchPlg.gd_APPLaunchTile_MouseLeftButtonUp] " + _strTitle + " URL: " + execute_URL);
            }
            catch (Exception)
            {
            }
        }

        public object GetUIComponent()
        {
            return this;
        }

        /// <summary>
        /// Has no work to do; the managers' Release calls it inside a try.
        /// </summary>
        public void Release()
        {

        }

        /// <summary>
        /// Picks one of four paths from the current install state and execute_flag. Installed and
        /// flagged: launch. Newly installed: restyle to on and launch. Newly removed: restyle to
        /// off and open the URL. Still absent: open the URL. Exists_APP runs again in each
        /// condition tested, and every call refreshes execute_Path and execute_Folder before the
        /// launch.
        /// </summary>
        private void gd_APPLaunchTile_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Hides the press mask that MouseLeftButtonDown shows.
            gd_TitleMask.Visibility = Visibility.Collapsed;
            try
            {
                if ((Exists_APP(Program_GUID) || Exists_APP(Program_GUID2)) && execute_flag == true)
                {
                    // DisplayName is read from Program_GUID only. When it is neither abmusic nor
                    // abmedia, the tile keeps its current look.
                    string displayname = GetDisplayName(Program_GUID);
                    if (displayname.CompareTo("abmusic") == 0)
                    {
                        _enPlgType = DorrilixSuitePlugin.PluginType.abMusic;
                        BrushConverter bc = new BrushConverter();
                        Brush bgcolor = (Brush)bc.ConvertFromString("#FFF3991C");
                        gd_Title.Background = bgcolor;
                        bg_color = bgcolor;
                        _styIconImage = "Abmusic_";
                        tb_Title.Text = "abMusic";
                        execute_flag = true;

                        string plgIconImage = _styIconImage + "on";
                        img_Icon.Style = (Style)Application.Current.FindResource(plgIconImage);
                    }
                    else if (displayname.CompareTo("abmedia") == 0)
                    {
                        _enPlgType = DorrilixSuitePlugin.PluginType.abMedia;
                        BrushConverter bc = new BrushConverter();
                        Brush bgcolor = (Brush)bc.ConvertFromString("#FF793AA3");
                        gd_Title.Background = bgcolor;
                        bg_color = bgcolor;
                        _styIconImage = "Abmedia_";
                        tb_Title.Text = "abMedia";
                        execute_flag = true;

                        string plgIconImage = _styIconImage + "on";
                        img_Icon.Style = (Style)Application.Current.FindResource(plgIconImage);
                    }

                    //Launch the APP
                    Process.Start(new ProcessStartInfo { FileName = execute_Path, WorkingDirectory = execute_Folder });
                    Log.i("[AppLaunchPlg.gd_APPLaunchTile_MouseLeftButtonUp] Launch " + _strTitle + "; FileName: " + execute_Path + " ; WorkingFolder: " + execute_Folder);
                }
                else if ((Exists_APP(Program_GUID) || Exists_APP(Program_GUID2)) && execute_flag == false)
                {
                    string displayname = GetDisplayName(Program_GUID);
                    if (displayname.CompareTo("abmusic") == 0)
                    {
                        _enPlgType = DorrilixSuitePlugin.PluginType.abMusic;
                        BrushConverter bc = new BrushConverter();
                        Brush bgcolor = (Brush)bc.ConvertFromString("#FFF3991C");
                        gd_Title.Background = bgcolor;
                        bg_color = bgcolor;
                        _styIconImage = "Abmusic_";
                        tb_Title.Text = "abMusic";
                    }
                    else if (displayname.CompareTo("abmedia") == 0)
                    {
                        _enPlgType = DorrilixSuitePlugin.PluginType.abMedia;
                        BrushConverter bc = new BrushConverter();
                        Brush bgcolor = (Brush)bc.ConvertFromString("#FF793AA3");
                        gd_Title.Background = bgcolor;
                        bg_color = bgcolor;
                        _styIconImage = "Abmedia_";
                        tb_Title.Text = "abMedia";
                    }

                    // Set after any restyle so the next click takes the first branch while the app
                    // stays installed.
                    execute_flag = true;

                    string plgIconImage = _styIconImage + "on";
                    img_Icon.Style = (Style)Application.Current.FindResource(plgIconImage);

                    //Launch the APP
                    Process.Start(new ProcessStartInfo { FileName = execute_Path, WorkingDirectory = execute_Folder });
                    Log.i("[AppLaunchPlg.gd_APPLaunchTile_MouseLeftButtonUp] Launch " + _strTitle + "; FileName: " + execute_Path + " ; WorkingFolder: " + execute_Folder);
                }
                else if (!(Exists_APP(Program_GUID) || Exists_APP(Program_GUID2)) && execute_flag)
                {
                    // An abMedia tile reverts to the abMusic look, matching the constructor's
                    // fallback for a missing app.
                    if (_enPlgType == DorrilixSuitePlugin.PluginType.abMedia)
                    {
                        _enPlgType = DorrilixSuitePlugin.PluginType.abMusic;
                        BrushConverter bc = new BrushConverter();
                        Brush bgcolor = (Brush)bc.ConvertFromString("#FFF3991C");
                        gd_Title.Background = bgcolor;
                        bg_color = bgcolor;
                        _styIconImage = "Abmusic_";
                        tb_Title.Text = "abMusic";
                    }

                    execute_flag = false;

                    // _styIconImage may have just changed, so the off style is built from its
                    // current value; Abmusic_ gives Abmusic_off.
                    string plgIconImage = _styIconImage + "off";
                    img_Icon.Style = (Style)Application.Current.FindResource(plgIconImage);

                    //Jump Webpage
                    Process.Start(execute_URL);
                    Log.i("[AppLaunchPlg.gd_APPLaunchTile_MouseLeftButtonUp] Launch " + _strTitle + " URL: " + execute_URL);
                }
                else if (!(Exists_APP(Program_GUID) || Exists_APP(Program_GUID2)) && !execute_flag)
                {
                    //Jump Webpage
                    Process.Start(execute_URL);
                    Log.i("[AppLaunchPlg.gd_APPLaunchTile_MouseLeftButtonUp] Launch " + _strTitle + " URL: " + execute_URL);
                }
            }
            catch (Exception ex)
            {
                // An exception from registry access or Process.Start is logged here rather than
                // reaching the caller.
                Log.e("[AppLaunchPlg.gd_APPLaunchTile_MouseLeftButtonUp] Launch " + _strTitle + " failed.", ex);
            }
        }

        ///<summary>
        ///Check if the application exists in the customer PC or not
        ///GUID = AnyString or GUID
        ///</summary>
        public bool Exists_APP(string GUID)
        {
            // A null GUID, such as an omitted GUID2, counts as not installed and leaves keyPath,
            // execute_Path and execute_Folder unchanged.
            if (GUID == null)
            {
                return false;
            }

            bool checkflag = false;

            string checkkeyPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            try
            {

                //32:20 OS, 64:20,32 OS
                RegistryKey rgkLocalMachine = Registry.LocalMachine.OpenSubKey(checkkeyPath);
                // First searches the native key, then Wow6432Node, and keyPath is set to the one
                // that holds the GUID. Where Wow6432Node is absent, OpenSubKey returns null and the
                // catch repeats the search with the native key only. Exceptions thrown inside the
                // catch reach the caller.
                checkkeyPath = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                if (rgkLocalMachine.GetSubKeyNames().Contains(GUID))
                {
                    // The native key is tested first, so a GUID present in both views resolves to
                    // the native path.
                    keyPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
                    checkflag = true;
                }
                else
                {
                    RegistryKey rgkLocalMachine2 = Registry.LocalMachine.OpenSubKey(checkkeyPath);
                    if (rgkLocalMachine2.GetSubKeyNames().Contains(GUID))
                    {
                        keyPath = checkkeyPath;
                        checkflag = true;
                    }
                }
            }
            catch
            {
                //32:96,120,144 OS
                RegistryKey rgkLocalMachine = Registry.LocalMachine.OpenSubKey(keyPath);
                checkkeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                if (rgkLocalMachine.GetSubKeyNames().Contains(GUID))
                {
                    checkflag = true;
                }
                else
                {
                    RegistryKey rgkLocalMachine2 = Registry.LocalMachine.OpenSubKey(checkkeyPath);
                    if (rgkLocalMachine2.GetSubKeyNames().Contains(GUID))
                    {
                        keyPath = checkkeyPath;
                        checkflag = true;
                    }
                }
            }

            // Get_EXE_Path reads keyPath as set just above, so these steps must stay in this
            // order.
            if (checkflag)
            {
                //Launch APP path
                execute_Path = Get_EXE_Path(GUID);

                //Check APP exist
                checkflag = System.IO.File.Exists(execute_Path);
            }
            else
            {
                // The log shows checkkeyPath, which names the Wow6432Node key after the normal
                // search and the native key after the catch path.
                Log.i("[AppLaunchPlg.Exists_APP] Can't find " + _strTitle + " regedit: HKEY_LOCAL_MACHINE\\" + checkkeyPath + "\\" + GUID);
            }
            

            if (checkflag)
            {
                // Cuts at the last backslash: C:\Program Files\abMusic\abMusic.exe gives the
                // folder C:\Program Files\abMusic, which the click handler uses as the working
                // directory.
                execute_Folder = execute_Path.Substring(0, execute_Path.LastIndexOf(@"\"));
                checkflag = Directory.Exists(execute_Folder);

                Log.i("[AppLaunchPlg.Exists_APP] " + _strTitle + " exists!");
            }
            else
            {
                Log.i("[AppLaunchPlg.Exists_APP] " + _strTitle + " doesnt exists, search path: " + execute_Path);
            }

            // True only when the registry key is found, the derived exe file exists and its folder
            // exists.
            return checkflag;
        }

        ///<summary>
        ///Get the application exe file path from key value
        ///GUID = AnyString or GUID
        ///</summary>
        private string Get_EXE_Path(string GUID)
        {
            // keyPath comes from the Exists_APP call that just found this GUID.
            string apppath = keyPath + "\\" + GUID;
            string regKeyPath = @"HKEY_LOCAL_MACHINE\" + apppath;
            string getIconValue = string.Empty;
            string exePath = string.Empty;
            try
            {
                // When the key cannot be opened, OpenSubKey returns null and GetValueNames throws.
                // The catch then returns the registry path string, which Exists_APP tests with
                // File.Exists.
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(apppath);
                if (regKey.GetValueNames().Contains("DisplayIcon"))
                {
                    getIconValue = Convert.ToString(Registry.GetValue(regKeyPath, "DisplayIcon", RegistryValueKind.String));
                }

                int index;
                // Reads the field, not a parameter, so the result depends on the type the tile
                // holds at that moment, including any switch made by the click handler.
                switch (_enPlgType)
                {
                    ///<summary>
                    ///Care Center return registry icon path 
                    ///</summary>
                    case DorrilixSuitePlugin.PluginType.CareCenter:
                        return getIconValue;

                    ///<summary>
                    ///Media applications return the exe path beside the registry icon path
                    ///</summary>
                    case DorrilixSuitePlugin.PluginType.abMedia:
                    case DorrilixSuitePlugin.PluginType.abMusic:
                        // The exe path is rebuilt beside the matched folder name. A DisplayIcon of
                        // C:\Apps\abMusic\icon.ico matches abMusic at index 8, keeps C:\Apps\ and
                        // gives C:\Apps\abMusic\abMusic.exe. The tests are case-sensitive and run
                        // in this order, so abMedia wins if both names appear.
                        if (getIconValue.IndexOf("abMedia") != -1)
                        {
                            index = getIconValue.IndexOf("abMedia");
                            exePath = getIconValue.Substring(0, index);
                            exePath = exePath + @"abMedia\abMedia.exe";
                        }
                        else if (getIconValue.IndexOf("abMusic") != -1)
                        {
                            index = getIconValue.IndexOf("abMusic");
                            exePath = getIconValue.Substring(0, index);
                            exePath = exePath + @"abMusic\abMusic.exe";
                        }
                        else if (getIconValue.IndexOf("Alririo Media") != -1)
                        {
                            index = getIconValue.IndexOf("Alririo Media");
                            exePath = getIconValue.Substring(0, index);
                            exePath = exePath + @"Alririo Media\AlririoMedia.exe";
                        }
                        // With no match, or with no DisplayIcon value, this is an empty string,
                        // which File.Exists reports as absent.
                        return exePath;

                    case DorrilixSuitePlugin.PluginType.abPhoto:
                        // Same rebuild as the media case, using the photo folder names.
                        if (getIconValue.IndexOf("abPhoto") != -1)
                        {
                            index = getIconValue.IndexOf("abPhoto");
                            exePath = getIconValue.Substring(0, index);
                            exePath = exePath + @"abPhoto\abPhoto.exe";
                        }
                        else if (getIconValue.IndexOf("Alririo Photo") != -1)
                        {
                            index = getIconValue.IndexOf("Alririo Photo");
                            exePath = getIconValue.Substring(0, index);
                            exePath = exePath + @"Alririo Photo\AlririoPhoto.exe";
                        }
                        return exePath;
                    case DorrilixSuitePlugin.PluginType.RAIDSetup:
                        // InstallLocation replaces the DisplayIcon value when present; otherwise
                        // the DisplayIcon text is used as the folder.
                        if (regKey.GetValueNames().Contains("InstallLocation"))
                        {
                            getIconValue = Convert.ToString(Registry.GetValue(regKeyPath, "InstallLocation", RegistryValueKind.String));
                        }
                        // An InstallLocation of C:\RAID gives C:\RAID\IAStorUI.exe.
                        exePath = getIconValue + @"\IAStorUI.exe";
                        return exePath;
                    default:
                        // Other types get the registry path itself rather than a file path.
                        return regKeyPath;
                }
            }
            catch (Exception)
            {
                ///<summary>
                ///Can't find the registry path, directly return the registry key
                ///</summary>
                return regKeyPath;

            }
        }

        /// <summary>
        /// Returns the lowercased DisplayName of the GUID's Uninstall key, searching the native
        /// view first and then Wow6432Node. It returns an empty string when the key or value is
        /// missing. Exceptions thrown inside its catch reach the caller.
        /// </summary>
        private string GetDisplayName(string GUID)
        {
            string displayname = string.Empty;
            bool checkflag = false;
            string regKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(regKeyPath);

            try
            {

                //32:20 OS, 64:20,32 OS
                regKey = Registry.LocalMachine.OpenSubKey(regKeyPath);
                // If the Wow6432Node key is absent, OpenSubKey returns null, GetSubKeyNames throws
                // and the catch retries the native key.
                string alternativeKeyPath = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                if (regKey.GetSubKeyNames().Contains(GUID))
                {
                    checkflag = true;
                }
                else
                {
                    regKey = Registry.LocalMachine.OpenSubKey(alternativeKeyPath);
                    if (regKey.GetSubKeyNames().Contains(GUID))
                    {
                        regKeyPath = alternativeKeyPath;
                        checkflag = true;
                    }
                }
            }
            catch
            {
                //32:96,120,144 OS
                regKey = Registry.LocalMachine.OpenSubKey(regKeyPath);
                // Here the alternative path equals the native one, so this block repeats the
                // native lookup.
                string alternativeKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                if (regKey.GetSubKeyNames().Contains(GUID))
                {
                    checkflag = true;
                }
                else
                {
                    regKey = Registry.LocalMachine.OpenSubKey(alternativeKeyPath);
                    if (regKey.GetSubKeyNames().Contains(GUID))
                    {
                        regKeyPath = alternativeKeyPath;
                        checkflag = true;
                    }
                }
            }

            if (checkflag)
            {
                regKeyPath = regKeyPath + "\\" + GUID;
                regKey = Registry.LocalMachine.OpenSubKey(regKeyPath);
                if (regKey.GetValueNames().Contains("DisplayName"))
                {
                    string fullKeyPath = @"HKEY_LOCAL_MACHINE\" + regKeyPath;
                    displayname = Convert.ToString(Registry.GetValue(fullKeyPath, "DisplayName", RegistryValueKind.String));
                }
            }
            // Lowercased so that callers can compare against abmusic and abmedia whatever the
            // registry's casing; an empty result stays empty.
            return displayname.ToLower();
        }

        /// <summary>
        /// Grows the icon by 10% while the pointer is over the tile.
        /// </summary>
        private void gd_APPLaunchTile_MouseEnter(object sender, MouseEventArgs e)
        {
            ScaleImage.ScaleX = 1.1;
            ScaleImage.ScaleY = 1.1;
        }
        private void gd_APPLaunchTile_MouseLeave(object sender, MouseEventArgs e)
        {
            ScaleImage.ScaleX = 1;
            ScaleImage.ScaleY = 1;

            // Hiding the mask here means a press that leaves the tile does not leave the mask
            // showing.
            Grid.SetRowSpan(gd_TitleMask, 2);

            gd_TitleMask.Visibility = Visibility.Collapsed;
        }

        private void gd_APPLaunchTile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stretches the mask over both grid rows and shows it while the button is down;
            // MouseLeftButtonUp and MouseLeave hide it.
            Grid.SetRowSpan(gd_TitleMask, 2);
            gd_TitleMask.Visibility = Visibility.Visible;
        }


    }
}
