/*
 * Supplies one lazily created manager for the abPhoto plugin, built the same way as the abMedia
 * one but with its own type, title, colour, prefix and GUID string. Instance yields the single
 * manager, GetUIComponent constructs the APPLanchPlg once and caches it, and Release forwards to
 * that cached object.
 */
using System;
using LogDebug;
using System.Windows.Media;

namespace BellaTo
{
    public class abPhotoManager : DorrilixSuitePlugin
    {
        #region CTOR & VARIANBLES
        private static string NAME = "[abPhotoManager] ";
        private static abPhotoManager _pabPhotoManager = null;
        private static Object _pInstanceLock = new Object();

        
        private APPLanchPlg _pabPhotoPlg = null;
        public static abPhotoManager Instance
        {
            get
            {
                // The first null test skips locking after creation; the repeated test inside the
                // lock keeps racing threads from building two managers.
                if (_pabPhotoManager == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pabPhotoManager == null) { _pabPhotoManager = new abPhotoManager(); }
                    }
                }

                return _pabPhotoManager;
            }
        }

        private abPhotoManager()
        { 
            //P20160909-03280
            BrushConverter bc = new BrushConverter();
            // Parsed once in the constructor, so GetUIComponent can pass the ready brush to the
            // plugin.
            _Colortitle = (Brush)bc.ConvertFromString("#FFFF5E1F");
            
        }
        #endregion CTOR & VARIANBLES

        #region IN COMMON
        DorrilixSuitePlugin.PluginType _enPlgType = PluginType.abPhoto;
        String _strTitleName = "abPhoto";
        //P20160909-03280
        Brush _Colortitle;
        public override System.Object GetUIComponent()
        {
            // On a construction exception, the field stays null, the method returns null, and a
            // later call tries again.
            if (_pabPhotoPlg == null)
            {
                try
                {
                    _pabPhotoPlg = new APPLanchPlg(_enPlgType, _strTitleName, _Colortitle, "Abphoto_", "{B5AD89F2-03D3-4206-8487-018298007DD0}");
                }
                catch (Exception ex)
                {
                    Log.e(NAME + " Create APPLanch() exception ---- " + ex.ToString());
                }
            }

            return _pabPhotoPlg;
        }

        public override PluginType GetPluginType()
        {
            return _enPlgType;
        }

        public override void Release()
        {
            try
            {
                // If GetUIComponent never produced a plugin, this throws on the null field; the
                // catch logs it and Release returns normally.
                _pabPhotoPlg.Release();
            }
            catch (Exception ex)
            {
                Log.e(NAME + " Release() exception ---- " + ex.ToString());
            }
        }
        #endregion IN COMMON
    }
}
