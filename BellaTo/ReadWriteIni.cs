namespace BellaTo
{
    public class ReadWriteIni
    {
        /// <summary>
        /// Where a config value is kept; AlririoDrivePlg.WriteConfigInfo takes it and writes
        /// nothing yet.
        /// </summary>
        public enum IniLocation
        {
        }
    }
}
