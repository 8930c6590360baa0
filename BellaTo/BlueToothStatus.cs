namespace BellaTo
{
    /// <summary>
    /// The Bluetooth state the service last reported: -1 until reported, then 0 (off) or 1 (on).
    /// _FirstRun stays true until both states have been reported.
    /// </summary>
    public class BlueToothStatus
    {
        public int EnabledStatus = -1;
        public int DiscoverStatus = -1;
        public bool _FirstRun = true;

        public enum _BT_MESSAGE_TYPE_
        {
            none,
            discover_off,
            bt_off,
            both_off,
            both_on
        }
    }
}
