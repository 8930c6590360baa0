/*
 * Defines the contract that each suite plugin manager implements: report its kind from PluginType,
 * return a UI object and release its resources.
 */
using System;

namespace BellaTo
{
    public abstract class DorrilixSuitePlugin
    {
        public enum PluginType
        {
            System = 0,
            SmartControl,
            AlririoDrive,
            CareCenter,
            RAIDSetup,
            abMedia,//P20160919-03175
            abPhoto,//P20160919-03175
            abMusic //P20160919-03175
        };
        public abstract PluginType GetPluginType();
        public abstract System.Object GetUIComponent();
        public abstract void Release();      
    }
}
