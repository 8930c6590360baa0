using System;
using LogDebug;

namespace BellaTo
{
    /// <summary>
    /// A single instance owns the Smart Control tile, created on first request, and hands it the
    /// pairing events and the pipe commands the portal receives.
    /// </summary>
    public class SmartControlManager : DorrilixSuitePlugin
    {
        #region "Singleton"
        private static string NAME = "[SmartControlManager] ";
        private static SmartControlManager _pSmartControlManager = null;
        private static object _pInstanceLock = new object();
        public static SmartControlManager Instance
        {
            get
            {
                if (_pSmartControlManager == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pSmartControlManager == null)
                        {
                            _pSmartControlManager = new SmartControlManager();
                        }
                    }
                }
                return _pSmartControlManager;
            }
        }

        private SmartControlManager() { }
        #endregion "Singleton"

        private SmartControlPlg _pSmartControlPlg = null;
        private PluginType _enPlgType = PluginType.SmartControl;

        /// <summary>
        /// The tutorial pages of the tile, in the order they are shown.
        /// </summary>
        public enum SmartControlTiles
        {
            FirstPage = 0,
            SecondPage,
            QRCode,
        }

        #region "Override DorrilixSuitePlugin"
        public override object GetUIComponent()
        {
            if (_pSmartControlPlg == null)
            {
                try
                {
                    _pSmartControlPlg = new SmartControlPlg();
                }
                catch (Exception ex)
                {
                    Log.e(NAME + " Create SmartControlPlg() exception ---- " + ex.ToString());
                }
            }
            return _pSmartControlPlg;
        }

        public override PluginType GetPluginType()
        {
            return _enPlgType;
        }

        public override void Release()
        {
            try
            {
                _pSmartControlPlg.Release();
            }
            catch (Exception ex)
            {
                Log.e(NAME + " SmartControlPlg Release() exception ---- " + ex.ToString());
            }
        }
        #endregion "Override DorrilixSuitePlugin"

        #region "User API"
        public void UpdatePairStatus(bool isSuccess)
        {
            if (_pSmartControlPlg != null)
                _pSmartControlPlg.UpdatePairStatus(isSuccess);
        }

        public void CloseAllChildWindow()
        {
            if (_pSmartControlPlg != null)
                _pSmartControlPlg.CloseAllChildWindow();
        }

        /// <summary>
        /// Called from the pipe server's thread; the tile marshals its UI work to the dispatcher.
        /// </summary>
        public void SendNamePIPEData(NAMEDPIPE_COMMAND data)
        {
            if (_pSmartControlPlg != null)
                _pSmartControlPlg.HandleNamePipeData(data);
        }
        #endregion "User API"
    }
}
