using System.Diagnostics;

namespace BellaTo
{
    /// <summary>
    /// One network adapter: its last measured speeds in KB/s and the counters they are read from.
    /// </summary>
    internal class Network
    {
        public double DownloadSpeed { get; set; }
        public double UploadSpeed { get; set; }
        public PerformanceCounter DownloadCount { get; set; }
        public PerformanceCounter UploadCount { get; set; }
    }
}
