using System;
using System.IO.Pipes;
using LogDebug;

namespace BellaTo
{
    /// <summary>
    /// Sends one NAMEDPIPE_COMMAND to a named pipe on this machine, laid out as the pipe servers
    /// read it back (see MainWindow.WaitForConnectionCallBack).
    /// </summary>
    public class NamePipedSender
    {
        private static string NAME = "[NamePipedSender] ";
        private static NamePipedSender _pNamePipedSender = null;
        private static object _pInstanceLock = new object();
        public static NamePipedSender Instance
        {
            get
            {
                if (_pNamePipedSender == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pNamePipedSender == null)
                        {
                            _pNamePipedSender = new NamePipedSender();
                        }
                    }
                }
                return _pNamePipedSender;
            }
        }

        private NamePipedSender() { }

        /// <summary>
        /// Waits at most 1000 ms for the server. Returns false when the pipe can't be reached or
        /// written.
        /// </summary>
        public bool SendNamepipe(string pipeName, int command, string data = null)
        {
            try
            {
                NAMEDPIPE_COMMAND namedPipeCommand = new NAMEDPIPE_COMMAND();
                namedPipeCommand.Command = command;
                namedPipeCommand.Data = data;
                byte[] buffer = App.StructToBytes(namedPipeCommand);

                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
                {
                    pipeClient.Connect(1000);
                    pipeClient.Write(buffer, 0, buffer.Length);
                    pipeClient.Flush();
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.e(NAME + "Can't send command " + command + " to " + pipeName + ".", ex);
                return false;
            }
        }
    }
}
