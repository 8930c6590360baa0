/*
 * Provides the RAID Setup plugin as a singleton that creates its APPLanchPlg tile with a single
 * Uninstall GUID on the first GetUIComponent call. The tile resolves its executable as
 * IAStorUI.exe under the key's InstallLocation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using LogDebug;

namespace BellaTo
{
    public class RAIDSetupManager : DorrilixSuitePlugin
    {
        #region "Singleton"
        /// <summary>
        /// Log prefix used by GetUIComponent.
        /// </summary>
        private static string NAME = "[SmartControlManager] ";
        private static RAIDSetupManager _pRAIDSetupManager = null;
        private static object _pInstanceLock = new object();
        /// <summary>
        /// Double-checked lock: only one instance is created even when threads race on first
        /// access.
        /// </summary>
        public static RAIDSetupManager Instance
        {
            get
            {
                if (_pRAIDSetupManager == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pRAIDSetupManager == null)
                        {
                            _pRAIDSetupManager = new RAIDSetupManager();
                        }
                    }

                }
                return _pRAIDSetupManager;
            }
        }
        #endregion "Singleton"

        #region "Variable"
        APPLanchPlg _pRAIDSetupPlg;
        private PluginType _enPlgType = PluginType.RAIDSetup;
        private string _strTitleName = "RAID Setup";
        private Brush _Colortitle;
        #endregion "Variable"
        #region "Constructor"
        RAIDSetupManager()
        {
            BrushConverter bc = new BrushConverter();
            // A six-digit colour string has no alpha part, so the brush is opaque.
            _Colortitle = (Brush)bc.ConvertFromString("#FFC541");

        }


        #endregion "Constructor"
        #region "Override"
        public override object GetUIComponent()
        {
            if (_pRAIDSetupPlg == null)
            {
                try
                {
                    // GUID2 is null, so Exists_APP returns false for it and only the first GUID
                    // decides between launching and opening the web page. A constructor failure is
                    // logged and retried on the next call.
                    _pRAIDSetupPlg = new APPLanchPlg(_enPlgType, _strTitleName, _Colortitle, @"Raidsetup_", "{409CB30E-E457-4008-9B1A-ED1B9EA21140}", null);
                }
                catch (System.Exception ex)
                {
                    Log.e(NAME + " Create APPLanch() exception ---- " + ex.ToString());
                }
            }
            return _pRAIDSetupPlg;
        }

        public override PluginType GetPluginType()
        {
            return _enPlgType;
        }

        public override void Release()
        {
            try
            {
                // Throws on a null tile before the first GetUIComponent call; the empty catch
                // ignores it.
                _pRAIDSetupPlg.Release();
            }
            catch
            {

            }
        }
        #endregion "Override"
    }
}
