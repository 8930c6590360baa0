/*
 * Declares the handler signature for device-change notifications carrying DeviceChangedEventArgs.
 */
using Microsoft.Win32;
using System.Management;


namespace CommTools
{
    public delegate void DeviceChangedEventHandler(object sender, DeviceChangedEventArgs e);

}
