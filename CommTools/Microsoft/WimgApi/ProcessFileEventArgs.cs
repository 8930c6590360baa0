using System;
using System.Runtime.InteropServices;

namespace Microsoft.WimgApi
{
	/// <summary>
	/// This event occurs on the parent WimgApi class instance when a file that
	/// a client requested to be added to an image was processed by the WIM engines.
	/// </summary>
	public class ProcessFileEventArgs : EventArgs
	{
		private string m_FilePath;
		private bool m_Abort;
		/// <summary>
		/// Unmanaged address supplied by the WIM engine; it must stay valid until the handler
		/// returns, since SkipFile writes through it.
		/// </summary>
		private IntPtr m_SkipFileFlag;

		/// <summary>
		/// Class for the event args on file processing events.
		/// </summary>
		public ProcessFileEventArgs(string file, IntPtr skipFileFlag)
		{
			m_FilePath = file;
			m_SkipFileFlag = skipFileFlag;
		}

		/// <summary>
		/// Call this to skip the file. This will work by writing a zero flag to
		/// the unmanaged pointer provided to this class instance when it was constructed.
		/// </summary>
		public void SkipFile()
		{
			// A single zero byte is what marks the file as skipped; only the first byte at the
			// pointer is overwritten.
			byte[] m = { 0 };
			Marshal.Copy(m, 0, m_SkipFileFlag, m.Length);
		}

		/// <summary>
		/// The relative path to the file that is under processing.
		/// </summary>
		public string FilePath
		{
			get
			{
				// A null path is reported as an empty string so handlers never need a null check.
				string r = "";
				if (m_FilePath != null)
				{
					r = m_FilePath;
				}
				return r;
			}
		}

		/// <summary>
		/// Set this to true to abort processing. This will stop the current operation.
		/// </summary>
		public bool Abort
		{
			// Only stored here; the raising code must read it after the handler returns for the
			// abort to take effect.
			get { return m_Abort; }
			set { m_Abort = value; }
		}
	}
}
