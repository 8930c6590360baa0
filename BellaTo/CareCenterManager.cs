/*
 * Provides the Care Center plugin as a lazily created singleton that builds one APPLanchPlg tile
 * on the first GetUIComponent call. The tile receives two Uninstall GUIDs and counts as installed
 * when either one is found.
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
    public class CareCenterManager : DorrilixSuitePlugin
    {
        #region "Singleton"
        private static string NAME = "[CareCenterManager] ";
        private static CareCenterManager _pCareCenterManager = null;
        private static object _pInstanceLock = new object();
        /// <summary>
        /// The second null test inside the lock means threads racing on first access still create
        /// only one instance.
        /// </summary>
        public static CareCenterManager Instance
        {
            get
            {
                if (_pCareCenterManager == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pCareCenterManager == null)
                        {
                            _pCareCenterManager = new CareCenterManager();
                        }
                    }
                }
                return _pCareCenterManager;
            }
        }
        #endregion "Singleton"

        #region "Private Variable"
        APPLanchPlg _pCareCenterPlg;

        private PluginType _enPlgType = PluginType.CareCenter;
        private string _strTitleName = "Alririo Care Center";
        private Brush _Colortitle;
        #endregion "Private Variable"
        #region "Constructor"
        CareCenterManager()
        {
            BrushConverter bc = new BrushConverter();
            _Colortitle = (Brush)bc.ConvertFromString("#FF48AA94");
        }
        #endregion "Constructor"

        #region "Override DorrilixSuitePlugin"

        ///<summary>
        ///TileBar Function
        ///</summary>
        public override object GetUIComponent()
        {
            ///<summary>
            ///Tilebar will check if Care Center exists: APP_Execute or WEBpage
            ///</summary>
            if (_pCareCenterPlg == null)
            {
                try
                {
                    // If the tile constructor throws, the error is logged and null is returned;
                    // the next call tries again because the field is still null.
                    _pCareCenterPlg = new APPLanchPlg(_enPlgType, _strTitleName, _Colortitle, @"CareCenter_", "{A424844F-CDB3-45E2-BB77-1DDE4A091E76}", "{1AF41E84-3408-499A-8C93-8891F0612719}");
                }
                catch (System.Exception ex)
                {
                    Log.e(NAME + " Create APPLanch() exception ---- " + ex.ToString());
                }
            }
            return _pCareCenterPlg;
        }

        public override PluginType GetPluginType()
        {
            return _enPlgType;
        }

        public override void Release()
        {
            try
            {
                // Before the first GetUIComponent call the tile is null; this call then throws and
                // the empty catch ignores it.
                _pCareCenterPlg.Release();
            }
            catch
            {

            }
        }

        #endregion "Override DorrilixSuitePlugin"
    }
}
