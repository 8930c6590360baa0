using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace CommTools
{
	/// <summary>
	/// Provides notification of device change.
	/// To use, create an instance of this class and call RegisterDeviceNotification() to begin receiving events.
	/// </summary>

	public class DeviceChangeNotification : IDisposable
	{
		///For more information, see https://msdn.microsoft.com/en-us/library/windows/desktop/aa363202.aspx
		protected const int _dbtDeviceArrival = 0x8000;
		/// <summary>
		/// Win32 codes: HwndHandler compares msg with _wmDeviceChange and wparam with the two DBT
		/// values. _dbtDevtypDeviceInterface is the device type put in the registration filter.
		/// </summary>
		protected const int _dbtDeviceRemoveComplete = 0x8004;
		protected const int _dbtDevtypDeviceInterface = 5;
		protected const int _wmDeviceChange = 0x0219;

		#region Static Functions

		/// <summary>
		/// Gets the device name.
		/// </summary>
		/// <param name="dbi">The device interface to get a name for.</param>
		public static string GetDeviceName(DevBroadcastDeviceInterface dbi)
		{
			// A null dbi.Name makes the Split below throw NullReferenceException.
			LanrizoLogger.LogTrace($"Get device name of \"{dbi.Name}\" ...");
			// Split the full device name into parts.
			string[] parts = dbi.Name.Split('#');
			// The interface path is split at '#'. For "\\?\USB#VID_1&PID_2#ABC#{guid}" the parts
			// are "\\?\USB", the hardware id and the instance id, and these name the key under
			// Enum. With fewer than three parts no registry lookup is made and the empty string is
			// returned.
			if (parts.Length >= 3)
			{
				// device class part (after the "\\?\" prefix)
				string deviceClass = parts[0].Substring(parts[0].IndexOf(@"?\") + 2);

				// hardware id part
				string hardwareId = parts[1];

				// instance id part
				string instanceId = parts[2];

				// Open the device registry key for this device name.
				string regPath = $@"SYSTEM\CurrentControlSet\Enum\{deviceClass}\{hardwareId}\{instanceId}";

				LanrizoLogger.LogInfo($"Registry key path: {regPath}");

				// Open the registry subkey.
				Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath);
				// The finally disposes the key on every path, including the returns inside the
				// try.
				try
				{
					// If the key could be opened.
					if (regkey != null)
					{

						// Check to see if the friendly name value exists
						// then return its value.
						object val = regkey.GetValue("FriendlyName");
						// FriendlyName wins over DeviceDesc. The empty string is returned when
						// neither exists or the key can't be opened.
						if (val != null)
						{

							return val.ToString();

						}
						else
						{

							LanrizoLogger.LogInfo("'FriendlyName' doesn't exist.");

							// or return a DeviceDesc value split at the ';'
							// if a friendly name value doesn't exist.
							val = regkey.GetValue("DeviceDesc");
							if (val != null)
							{

								// Only the text after the last ';' is kept. For example
								// "@usb.inf,%desc%;USB Device" gives "USB Device", and a value
								// without ';' is returned whole.
								return val.ToString().Split(';').Last();

							}
							else
							{

								LanrizoLogger.LogInfo("'DeviceDesc' doesn't exist.");

							}

						}

					}
					else
					{

						LanrizoLogger.LogWarn("The registry key doesn't exist.");

					}
				}
				finally
				{
					// Dispose the RegistryKey object.
					if (regkey != null)
						regkey.Dispose();
				}
			}
			// return a empty string if nothing was found.
			return string.Empty;
		}

		#endregion //Static Functions

		#region Events

		/// <summary>
		/// Occurs when a device-change event occurs.
		/// </summary>
		/// <leveldoc cref="E:DeviceChangeNotifier.DeviceArrived"></leveldoc>
		public event DeviceChangedEventHandler DeviceArrived;

		/// <summary>
		/// Occurs when a device-change event occurs.
		/// </summary>
		/// <leveldoc cref="E:DeviceChangeNotifier.DeviceRemoved"></leveldoc>
		public event DeviceChangedEventHandler DeviceRemoved;

		#endregion //Events

		#region Member Variables

		/// <summary>
		/// A dictionary to hold a handle for each registered device so that we can unregister later.
		/// </summary>
		/// <example>
		///			matching each device GUID with a device notification handle value.	
		/// </example>
		private Dictionary<Guid, IntPtr> _notificationHandle = new Dictionary<Guid, IntPtr>();

		/// <summary>
		/// The win32 window handle used to filter the window messages we subclass.
		/// </summary>
		private IntPtr _windowHandle = IntPtr.Zero;

		/// <summary>
		/// var for the cleanup check / deconstructor bool
		/// </summary>
		private bool _isDisposed = false;

		#endregion //Member Variables

		#region Constructors / Destructors

		///<summary>
		///	Initializes a new instance of the <see cref="M:DeviceChangeNotifier"/> class.
		///</summary>
		public DeviceChangeNotification()
		{
			//Empty base constructor.
		}

		///<summary>
		///	Finalizes an instance of the <see cref="M:DeviceChangeNotifier"/> class.
		///</summary>
		~DeviceChangeNotification()
		{
			//Call dispose as it this will guarantee this class is cleaned out when GC comes to call deconstructor.
			Dispose();
		}

		/// <summary>
		/// Creates a new instance of the DeviceNotifier class.
		/// </summary>
		/// <param name="windowHandle">Parent window to filter window windowMessages for.
		/// Our WndProc function will be specified here and this object will call our specified WndProc function when window messages</param>
		public DeviceChangeNotification(IntPtr windowHandle)
		{
			// Keep the window handle that was passed along.
			_windowHandle = windowHandle;
		}

		#endregion //Constructors / Destructors

		#region Public Methods

		/// <summary>
		/// Registers to receive device change notifications for the specified device GUID class.
		/// </summary>
		/// <param name="deviceGuid">The device GUID to register notifications for.</param>
		/// <exception cref="InvalidOperationException">Thrown when window handle not specified.</exception>
		/// <exception cref="InvalidOperationException">Thrown when Failed registering notification: 0x(HEX HERE).</exception>
		public void RegisterDeviceNotification(Guid deviceGuid)
		{
			LanrizoLogger.LogTrace("RegisterDeviceNotification()...");
			LanrizoLogger.LogInfo("Device Guid: " + deviceGuid.ToString());

			// If no window handle was specified then do nothing. We can't register without a window to receive our WndProc messages. If the
			// window handle was already created then it is too late to specify one at this point. Have the windowHandle that has been
			// passes at construction time that was specified earlier.
			if (_windowHandle == IntPtr.Zero)
			{
				// Registration needs a window to receive WM_DEVICECHANGE. Instances built with the
				// parameterless constructor always throw here.
				throw new InvalidOperationException("Window handle not specified.");
			}

			// A GUID registered already is refused before a second native registration is made.
			if (_notificationHandle.ContainsKey(deviceGuid))
			{
				throw new ArgumentException("The device GUID is registered already.", "deviceGuid");
			}

			// specify the size and buffer needed for the native DEV_BROADCAST_DEVICEINTERFACE data structure
			DevBroadcastDeviceInterface dbi = new DevBroadcastDeviceInterface
			{
				DeviceType = _dbtDevtypDeviceInterface,
				Reserved = 0,
				ClassGuid = deviceGuid,
				Name = ""
			};
			// The native filter carries its own size field, so it is filled in from the marshalled
			// size before the copy.
			dbi.Size = Marshal.SizeOf(dbi);
			IntPtr buffer = Marshal.AllocHGlobal(dbi.Size);
			// Flags 0 names the recipient as a window handle, so notifications arrive as
			// WM_DEVICECHANGE at that window.
			Marshal.StructureToPtr(dbi, buffer, true);

			// Register for the device notification with the windowHandle provided
			IntPtr notificationHandle = Win32Api.RegisterDeviceNotification(_windowHandle, buffer, 0);
			int lastError = Marshal.GetLastWin32Error();
			// The filter is copied by the call, so its buffer is freed at once.
			Marshal.FreeHGlobal(buffer);

			// we should have a good notificationHandle value if not then its a fail.
			if (notificationHandle != IntPtr.Zero)
			{
				// Successful. Stash this in a list with its deviceGuid.
				_notificationHandle.Add(deviceGuid, notificationHandle);
			}
			else
			{
				// failure registering let them know
				throw new InvalidOperationException("Failed registering notification: 0x" + lastError.ToString("X8"));
			}
		}

		/// <summary>
		/// Unregisters notifications for the device.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown when window handle not specified.</exception>
		public void UnregisterDeviceNotification()
		{
			LanrizoLogger.LogTrace("UnregisterDeviceNotification()...");

			// if no window handle was specified then we have nothing to do.
			if (_windowHandle == IntPtr.Zero)
			{

				throw new InvalidOperationException("Window handle not specified.");

			}

			// Work on a copy, because the per-GUID overload removes entries from
			// _notificationHandle and enumerating the live dictionary would fail. The first
			// failing unregistration throws and stops the loop, so later GUIDs stay registered.
			Dictionary<Guid, IntPtr> deviceList = new Dictionary<Guid, IntPtr>(_notificationHandle);

			foreach (KeyValuePair<Guid, IntPtr> deviceInfo in deviceList)
			{
				UnregisterDeviceNotification(deviceInfo.Key);
			}

		}

		/// <summary>
		/// Unregisters notifications for the they device GUID specified in in
		///  call to RegisterDeviceNotifications.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown when window handle not specified.</exception>
		/// <exception cref="InvalidOperationException">Thrown when Failed unregistering notification: 0x(HEX HERE).</exception>
		/// <param name="deviceGuid">Device GUID</param>
		public void UnregisterDeviceNotification(Guid deviceGuid)
		{
			// A GUID that was never registered is a no-op. The entry is removed only after
			// unregistration succeeds, so a failure leaves it in place.
			LanrizoLogger.LogTrace("UnregisterDeviceNotification()...");
			LanrizoLogger.LogInfo("Device Guid: " + deviceGuid.ToString());

			// if no window handle was specified then we have nothing to do.
			if (_windowHandle == IntPtr.Zero)
			{
				throw new InvalidOperationException("Window handle not specified.");
			}

			// if we have a good window handle and it the device GUID is registered.
			if (_notificationHandle.ContainsKey(deviceGuid))
			{
				// get the device notification handle IntPtr that we got from RegisterDeviceNotification()
				IntPtr notificationHandle = _notificationHandle[deviceGuid];

				// if we have a good notification handle
				if (notificationHandle != IntPtr.Zero)
				{
					// attempt to unregister the device notification
					if (!Win32Api.UnregisterDeviceNotification(notificationHandle))
					{

						// if it fails let the user know
						throw new InvalidOperationException("Failed unregistering notification: 0x" + Marshal.GetLastWin32Error().ToString("X8"));
					}
				}

				// remove it from the list of registered windows to get notifications.
				_notificationHandle.Remove(deviceGuid);
			}
		}

		/// <summary>
		///  Dispose code for this class.
		/// </summary>
		/// IDisposable.Dispose() implementation.
		///<!-- Called when user calls Dispose() -->
		/// <see cref="Dispose()"/>
		public void Dispose()
		{
			// only clean if we have to
			if (!_isDisposed)
			{
				//unregister the device notification and do not throw exception
				try
				{
					if (_windowHandle != IntPtr.Zero)
						UnregisterDeviceNotification();
				}
				catch (InvalidOperationException)
				{
					// A failed unregistration, e.g. of a window that is gone, is not thrown from
					// Dispose, which the finalizer also calls.
				}

				//set flag so we wont try to dispose more than once.
				_isDisposed = true;
			}
		}

		#endregion //Public Methods

		#region Worker Code

		/// <summary>
		/// Our helper function to call the window proc function which our users wants to take care of windowMessages in
		/// </summary>
		/// <param name="hwnd">the window handle of this process passed on the windowMessages</param>
		/// <param name="msg">the message the windows sends us</param>
		/// <param name="wparam">some kind of message data MSB:event type LSB:Device type</param>
		/// <param name="lparam">more message data like the address of a data structure</param>
		/// <param name="handled">set to true if we already have handled that windows message ignore if false</param>
		public IntPtr HwndHandler(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
		{
			// If the windows messages tells us its a device change and the lParam contains some information
			// Only a device interface broadcast carries a DEV_BROADCAST_DEVICEINTERFACE; the
			// header's device type, after its size, tells it from a volume or port broadcast.
			if (msg == _wmDeviceChange && lparam != IntPtr.Zero && Marshal.ReadInt32(lparam, 4) == _dbtDevtypDeviceInterface)
			{
				// specify the structure that we want to cast the windows message as
				DevBroadcastDeviceInterface dbi = (DevBroadcastDeviceInterface)Marshal.PtrToStructure(lparam, typeof(DevBroadcastDeviceInterface));
				// The name is looked up, with a registry read, for every device-change message
				// carrying data. This happens before the event type is checked, so messages that
				// raise no event also do the lookup.
				string name = GetDeviceName(dbi);

				// Process the different device windowMessages.
				switch ((int)wparam)
				{
					// new device arrived
					case _dbtDeviceArrival:
						// Only arrival and remove-complete raise events; other wparam values are
						// ignored.
						if (DeviceArrived != null)
						{
							DeviceArrived(this, new DeviceChangedEventArgs(name, dbi.ClassGuid));
						}
						break;

					// device has been removed
					case _dbtDeviceRemoveComplete:
						if (DeviceRemoved != null)
						{
							DeviceRemoved(this, new DeviceChangedEventArgs(name, dbi.ClassGuid));
						}
						break;
				}
			}
			// if not handling it then be sure to say it
			handled = false;
			// handled is always left false and zero returned, so the message still reaches the
			// window's other handlers.
			return IntPtr.Zero;
		}

		#endregion //Worker Code
	}
}
