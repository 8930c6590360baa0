using System.Threading;

namespace BellaTo
{
    /// <summary>
    /// Holds a named mutex for the life of the process; the first process to create it is the
    /// single instance.
    /// </summary>
    public class SingleInstance
    {
        private Mutex _mutex;

        public bool IsSingleInstance { get; private set; }

        public SingleInstance(string mutexName)
        {
            bool createdNew;
            _mutex = new Mutex(true, mutexName, out createdNew);
            IsSingleInstance = createdNew;
        }
    }
}
