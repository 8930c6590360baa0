/*
 * Provides one lazily created manager that hands out the AlririoDrive plugin UI object through the
 * DorrilixSuitePlugin contract. Instance builds the manager once, GetUIComponent builds an
 * AlririoDrivePlg on first request and caches it, and Release forwards to that cached object, so
 * GetUIComponent has to run before Release does any real work.
 */
using System;
using LogDebug;

namespace BellaTo
{
    public class AlririoDriveManager : DorrilixSuitePlugin
    {
        #region CTOR & VARIANBLES
        /// <summary>
        /// Prefix for every log line this class writes.
        /// </summary>
        private static string NAME = "[AlririoDriveManager] ";
        private static AlririoDriveManager _pAlririoDriveManager = null;
        private static Object _pInstanceLock = new Object();

        /// <summary>
        /// P20160919-03068 _pAlririoDrivePlg
        /// </summary>
        private AlririoDrivePlg _pAlririoDrivePlg = null;
        public static AlririoDriveManager Instance
        {
            get
            {
                // The unlocked check skips the lock once the instance exists; the second check
                // inside the lock stops two threads that both saw null from each creating a
                // manager.
                if (_pAlririoDriveManager == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pAlririoDriveManager == null) { _pAlririoDriveManager = new AlririoDriveManager(); }
                    }
                }

                return _pAlririoDriveManager;
            }
        }

        /// <summary>
        /// Private, so the only way to get a manager is through Instance.
        /// </summary>
        private AlririoDriveManager() { }
        #endregion CTOR & VARIANBLES

        #region IN COMMON
        DorrilixSuitePlugin.PluginType _enPlgType = PluginType.AlririoDrive;

        /// <summary>
        /// Get the plugin UI
        /// </summary>
        public override System.Object GetUIComponent()
        {
            // If construction throws, the field stays null, null is returned, and the next call
            // tries again.
            if (_pAlririoDrivePlg == null)
            {
                try
                {
                    _pAlririoDrivePlg = new AlririoDrivePlg();
                }
                catch (Exception ex)
                {
                    Log.e(NAME + " Create AlririoDrivePlg() exception ---- " + ex.ToString());
                }
            }

            return _pAlririoDrivePlg;
        }

        /// <summary>
        /// Get the plugin type
        /// </summary>
        public override PluginType GetPluginType()
        {
            return _enPlgType;
        }

        /// <summary>
        /// release the resource
        /// </summary>
        public override void Release()
        {
            try
            {
                // When no plugin was ever created, this call throws on the null field, and the
                // exception is caught and logged rather than passed to the caller.
                _pAlririoDrivePlg.Release();
            }
            catch (Exception ex)
            {
                Log.e(NAME + " AlririoDrivePlg Release() exception ---- " + ex.ToString());
            }
        }
        #endregion IN COMMON

        #region USER API
        /// <summary>
        /// P20160923 enum tile event
        /// </summary>
        public enum AlririoDriveTiles
        {
            FirstPage = 0,
            SecondPage,
            ThirdPage,
        }
        #endregion USER API
            
    }
}
