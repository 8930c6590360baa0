/*
 * Supplies one lazily created manager for the abMedia plugin. Its UI is an APPLanchPlg built on
 * first request from this manager's plugin type, title, title brush, a name prefix and a fixed
 * GUID string. Instance creates the manager, GetUIComponent creates and caches the UI object, and
 * Release forwards to it.
 */
using System;
using LogDebug;
using System.Windows.Media;

namespace BellaTo
{
    public class abMediaManager : DorrilixSuitePlugin
    {
        #region CTOR & VARIANBLES
        private static string NAME = "[abMediaManager] ";
        private static abMediaManager _pabMediaManager = null;
        private static Object _pInstanceLock = new Object();

        
        private APPLanchPlg _pabMediaPlg = null;
        public static abMediaManager Instance
        {
            get
            {
                // The outer test avoids locking after creation, and the inner test stops two
                // racing threads from both constructing.
                if (_pabMediaManager == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pabMediaManager == null) { _pabMediaManager = new abMediaManager(); }
                    }
                }

                return _pabMediaManager;
            }
        }

        private abMediaManager() { 
            //P20160909-03280
            BrushConverter bc = new BrushConverter();
            // The brush is built here, so it is ready before GetUIComponent passes it to the
            // plugin.
            _Colortitle = (Brush)bc.ConvertFromString("#FF793AA3"); 
            
        }
        #endregion CTOR & VARIANBLES

        #region IN COMMON
        DorrilixSuitePlugin.PluginType _enPlgType = PluginType.abMedia;
        String _strTitleName = "abMedia";
        //P20160909-03280
        Brush _Colortitle;

        public override System.Object GetUIComponent()
        {
            // A failed construction is logged and leaves the field null, so null is returned and
            // the next call retries.
            if (_pabMediaPlg == null)
            {
                try
                {
                    
                    _pabMediaPlg = new APPLanchPlg(_enPlgType, _strTitleName, _Colortitle, "Abmedia_", "{E9AF1707-3F3A-49E2-8345-4F2D629D0876}");
                }
                catch (Exception ex)
                {
                    Log.e(NAME + " Create APPLanch() exception ---- " + ex.ToString());
                }
            }

            return _pabMediaPlg;
        }

        public override PluginType GetPluginType()
        {
            return _enPlgType;
        }

        public override void Release()
        {
            try
            {
                // Throws on the null field if no plugin was created; that exception is caught and
                // logged.
                _pabMediaPlg.Release();
            }
            catch (Exception ex)
            {
                Log.e(NAME + " Release() exception ---- " + ex.ToString());
            }
        }
        #endregion IN COMMON
    }
}
