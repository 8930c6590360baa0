using System;

namespace CommTools
{
	/// <summary>
	/// Provides data for the DeviceArrived / DeviceRemoved event.
	/// </summary>
	public class DeviceChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Get the symbolic name for the device that changed.
		/// </summary>
		/// <value>Symbolic name for the device that changed.</value>
		public string DeviceName { get; private set; }

		/// <summary>
		/// Get the GUID of the interface class that changed.
		/// </summary>
		/// <value>GUID of the interface class that changed.</value>
		public Guid DeviceGuid { get; private set; }

		/// <summary>
		/// Creates a new instance of DeviceChangedEventArgs class.
		/// </summary>
		public DeviceChangedEventArgs()
		{
			// Defaults keep both properties non-null; Guid.Empty means no interface class was
			// given.
			DeviceName = string.Empty;
			DeviceGuid = Guid.Empty;
		}

		/// <summary>
		/// Creates a new instance of DeviceChangedEventArgs class.
		/// </summary>
		/// <param name="deviceName">Symbolic name of the device that changed.</param>
		/// <param name="deviceGuid">GUID of the interface class that changed.</param>
		public DeviceChangedEventArgs(string deviceName, Guid deviceGuid)
		{
			//Set the properties to the given values.
			DeviceName = deviceName;
			// When raised by DeviceChangeNotification, DeviceName holds the looked-up readable
			// name and is empty when none was found.
			DeviceGuid = deviceGuid;
		}

	}
}
