using System;

namespace Microsoft.WimgApi
{
	/// <summary>
	/// Event args containing the WPARAM and LPARAM provided by unmanged code for
	/// CaptureImage, ApplyImage, Commit events. The UserData may specify
	/// information other than the user data provided on CaptureImage and ApplyImage.
	/// Review the WIM APIs to determine the meaning of the provided parameters.
	/// </summary>
	public class DefaultImageEventArgs : EventArgs
	{
		/// <summary>
		/// The pointers are stored as received and never dereferenced or freed here; their meaning
		/// depends on the WIM message that raised the event.
		/// </summary>
		private IntPtr m_wParam, m_lParam, m_UserData;

		public DefaultImageEventArgs(IntPtr wideParameter, IntPtr leftParameter, IntPtr userData)
		{
			m_wParam = wideParameter;
			m_lParam = leftParameter;
			m_UserData = userData;
		}

		/// <summary>
		/// Despite the name, this is the message's WPARAM as passed to the constructor.
		/// </summary>
		public IntPtr WideParameter
		{
			get { return m_wParam; }
		}

		/// <summary>
		/// Despite the name, this is the message's LPARAM as passed to the constructor.
		/// </summary>
		public IntPtr LeftParameter
		{
			get { return m_lParam; }
		}

		public IntPtr UserData
		{
			get { return m_UserData; }
		}
	}
}
