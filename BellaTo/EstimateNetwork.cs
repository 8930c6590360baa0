/*
 * Samples per-second byte counters for one Ethernet and one Wi-Fi adapter and exposes them as
 * bindable properties in KB per second. ParserNetworkDevice pairs performance-counter instance
 * names with network interfaces and stores the matching counters in the two Network holders.
 * UpdateNetworkInfo then reads those counters and pushes the values through the property setters,
 * which raise PropertyChanged. ParserNetworkDevice has to run before UpdateNetworkInfo, because
 * the constructor creates the holders without assigning any counters.
 */
using System;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Windows;

namespace BellaTo
{
	internal class EstimateNetwork : System.ComponentModel.INotifyPropertyChanged
	{
		#region Public Method

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		public EstimateNetwork()
		{
			_Wifi = new Network();
			_Ethernet = new Network();
		}

		public double WifiDownSpeed
		{
			get
			{
				return _Wifi.DownloadSpeed;
			}
			set
			{
				_Wifi.DownloadSpeed = value;
				OnPropertyChanged("WifiDownSpeed");
			}
		}

		public double WifiUpSpeed
		{
			get
			{
				return _Wifi.UploadSpeed;
			}
			set
			{
				_Wifi.UploadSpeed = value;
				OnPropertyChanged("WifiUpSpeed");
			}
		}

		public double EthernetDownSpeed
		{
			get
			{
				return _Ethernet.DownloadSpeed;
			}
			set
			{
				_Ethernet.DownloadSpeed = value;
				OnPropertyChanged("EthernetDownSpeed");
			}
		}

		public double EthernetUpSpeed
		{
			get
			{
				return _Ethernet.UploadSpeed;
			}
			set
			{
				_Ethernet.UploadSpeed = value;
				OnPropertyChanged("EthernetUpSpeed");
			}
		}

		public void UpdateNetworkInfo()
		{
			try
			{
				// NextValue returns bytes per second, so dividing by 1024 gives KB/s rounded to
				// two places, e.g. 2560 becomes 2.5. Each adapter sits in its own try, so a
				// failure on Ethernet still lets Wi-Fi be read, and a failed read leaves the
				// earlier value in place.
				EthernetDownSpeed = Math.Round((_Ethernet.DownloadCount.NextValue() / 1024), 2);
				EthernetUpSpeed = Math.Round((_Ethernet.UploadCount.NextValue() / 1024), 2);
			}
			catch
			{

			}

			try
			{
				WifiDownSpeed = Math.Round((_Wifi.DownloadCount.NextValue() / 1024), 2);
				WifiUpSpeed = Math.Round((_Wifi.UploadCount.NextValue() / 1024), 2);
			}
			catch
			{

			}
		}

		public void ParserNetworkDevice()
		{
			try
			{
				// Any exception stops the matching and keeps whatever counters were assigned up to
				// that point.
				PerformanceCounterCategory networkCategory = new PerformanceCounterCategory("Network Interface");
				string[] networkCardInstanceName = networkCategory.GetInstanceNames();

				System.Net.NetworkInformation.NetworkInterface[] interfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

				foreach (string tmpInstanceName in networkCardInstanceName)
				{
					LogDebug.Log.i("[EstimateNetwork.ParserNetworkDevice] PerformanceCounterCategory Network Interface: " + tmpInstanceName);
				}
				foreach (System.Net.NetworkInformation.NetworkInterface tmpInterface in interfaces)
				{
					LogDebug.Log.i("[EstimateNetwork.ParserNetworkDevice] NetworkInterface.GetAllNetworkInterfaces() - Name:" + tmpInterface.Name + "; Description:" + tmpInterface.Description + "; InterfaceType:" + tmpInterface.NetworkInterfaceType);
				}

				// Every counter instance is tested against every interface. A later match of the
				// same type overwrites the counters, so the last matching adapter of each type
				// wins. Interface types other than Ethernet and Wireless80211 are ignored.
				foreach (string tmpInstanceName in networkCardInstanceName)
				{
					foreach (System.Net.NetworkInformation.NetworkInterface tmpInterface in interfaces)
					{
						// Compare instance name with Name or Description
						if (CompareString(tmpInstanceName, tmpInterface.Name) ||
							CompareString(tmpInstanceName, tmpInterface.Description))
						{
							switch (tmpInterface.NetworkInterfaceType)
							{
							case System.Net.NetworkInformation.NetworkInterfaceType.Ethernet:
								_Ethernet.DownloadCount = new PerformanceCounter("Network Interface", "Bytes Received/sec", tmpInstanceName);
								_Ethernet.UploadCount = new PerformanceCounter("Network Interface", "Bytes Sent/sec", tmpInstanceName);
								break;
							case System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211:
								_Wifi.DownloadCount = new PerformanceCounter("Network Interface", "Bytes Received/sec", tmpInstanceName);
								_Wifi.UploadCount = new PerformanceCounter("Network Interface", "Bytes Sent/sec", tmpInstanceName);
								break;
							}
						}
					}
				}
			}
			catch (Exception) { }
		}


        #endregion

        #region Private Method

        /// <summary>
        /// Reduces both names to lowercase letters and digits before comparing, so "Intel(R) Wi-Fi"
        /// and "Intel[R] Wi-Fi" both become "intelrwifi" and match. Any character outside a-z and
        /// 0-9 is dropped entirely.
        /// </summary>
        private bool CompareString(string sA, string sB)
		{
			sA = Regex.Replace(sA.ToLower(), "[^a-z0-9]", "");
			sB = Regex.Replace(sB.ToLower(), "[^a-z0-9]", "");

			LogDebug.Log.i("[EstimateNetwork.CompareString] string A: " + sA + " ;string B: " + sB);

			return sA.Equals(sB);
		}

		#endregion

		#region Global Variables

		private Network _Wifi;
		private Network _Ethernet;

		#endregion
	}
}
