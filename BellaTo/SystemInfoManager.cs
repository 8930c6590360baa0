/*
 * Lazily creates one System tile and reports the System plugin type to the suite. Instance builds
 * the manager under a lock. GetUIComponent creates the tile on its first call and returns that
 * same tile afterwards. Release stops the tile's timer.
 */
using System;
using LogDebug;

namespace BellaTo
{
    /// <summary>
    /// A single instance owns the System tile, created on first request.
    /// </summary>
    public class SystemInfoManager : DorrilixSuitePlugin
    {
        #region "Singleton"
        private static string NAME = "[SystemInfoManager] ";
        private static SystemInfoManager _pSystemInfoManager = null;
        private static object _pInstanceLock = new object();
        public static SystemInfoManager Instance
        {
            get
            {
                // The unlocked check skips the lock once the instance exists; the second check
                // inside the lock keeps two threads that both saw null from creating two managers.
                if (_pSystemInfoManager == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pSystemInfoManager == null)
                        {
                            _pSystemInfoManager = new SystemInfoManager();
                        }
                    }
                }
                return _pSystemInfoManager;
            }
        }

        private SystemInfoManager() { }
        #endregion "Singleton"

        private SystemInfoPlg _pSystemInfoPlg = null;
        private PluginType _enPlgType = PluginType.System;

        public override object GetUIComponent()
        {
            // If the constructor throws, the field stays null: null is returned, and the next call
            // tries to create the tile again.
            if (_pSystemInfoPlg == null)
            {
                try
                {
                    _pSystemInfoPlg = new SystemInfoPlg();
                }
                catch (Exception ex)
                {
                    Log.e(NAME + " Create SystemInfoPlg() exception ---- " + ex.ToString());
                }
            }
            return _pSystemInfoPlg;
        }

        public override PluginType GetPluginType()
        {
            return _enPlgType;
        }

        public override void Release()
        {
            try
            {
                // When no tile was ever created, the null reference throws here, and the exception
                // is only logged.
                _pSystemInfoPlg.Release();
            }
            catch (Exception ex)
            {
                Log.e(NAME + " SystemInfoPlg Release() exception ---- " + ex.ToString());
            }
        }
    }
}
