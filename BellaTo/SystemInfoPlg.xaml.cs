/*
 * Builds the System tile. The constructor colors the title by theme, then a pool thread creates
 * the disk and network estimators and hands them to the UI thread. The UI thread swaps the wait
 * mark for the storage panel, draws once and starts a one-second timer. On each tick, UpdateUI
 * refreshes both estimators and rewrites the texts.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace BellaTo
{
    /// <summary>
    /// The System tile: disk occupancy of the fixed disks (EstimateStorage) and the Wi-Fi and
    /// Ethernet speeds (EstimateNetwork), refreshed every second. The first estimate reads WMI, so
    /// it runs on a pool thread while a wait mark is shown.
    /// </summary>
    public partial class SystemInfoPlg : UserControl
    {
        private EstimateStorage _pStorage;
        private EstimateNetwork _pNetwork;
        private DispatcherTimer _pTimer;

        public SystemInfoPlg()
        {
            InitializeComponent();

            if (MainWindow.GetTheme() == Theme.HelloKitty)
                gd_Title.Background = new SolidColorBrush(Color.FromRgb(244, 156, 195));
            else
                gd_Title.Background = new SolidColorBrush(Color.FromRgb(0x41, 0x40, 0x42));

            _pTimer = new DispatcherTimer();
            _pTimer.Interval = TimeSpan.FromSeconds(1);
            _pTimer.Tick += (sender, e) => UpdateUI();

            // The estimators are built off the UI thread. The fields are assigned only inside the
            // dispatcher callback, and the timer starts there after they are set, so every
            // UpdateUI call runs on the UI thread with _pNetwork already assigned.
            ThreadPool.QueueUserWorkItem((state) =>
            {
                EstimateStorage storage = null;
                EstimateNetwork network = new EstimateNetwork();
                // A storage failure leaves storage null. The storage panel is still made visible,
                // but UpdateUI then fills in only the network speeds.
                try
                {
                    storage = new EstimateStorage();
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e("[SystemInfoPlg] Estimate storage failed.", ex);
                }
                network.ParserNetworkDevice();

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _pStorage = storage;
                    _pNetwork = network;
                    wa_Storage.Visibility = Visibility.Collapsed;
                    sp_Storage.Visibility = Visibility.Visible;
                    UpdateUI();
                    _pTimer.Start();
                }));
            });
        }

        private void UpdateUI()
        {
            string sizeUnit = " " + FileSizeLevel.GB;
            string speedUnit = " " + FileSizeLevel.KB + "/s";

            // _pStorage is null only when EstimateStorage threw during start-up; _pNetwork needs
            // no such check because it is always assigned before the timer starts.
            if (_pStorage != null)
            {
                _pStorage.UpdateStorageInfo();
                tb_OccupyPercent.Text = _pStorage.OccupyPercent + "%";
                pb_Occupy.Value = _pStorage.OccupyPercent;
                tb_OccupySize.Text = _pStorage.OccupySize + sizeUnit + " / " + _pStorage.TotalSize + sizeUnit;
            }

            _pNetwork.UpdateNetworkInfo();
            tb_Wifi.Text = "Wi-Fi: \u2193 " + _pNetwork.WifiDownSpeed + speedUnit + "  \u2191 " + _pNetwork.WifiUpSpeed + speedUnit;
            tb_Ethernet.Text = "Ethernet: \u2193 " + _pNetwork.EthernetDownSpeed + speedUnit + "  \u2191 " + _pNetwork.EthernetUpSpeed + speedUnit;
        }

        public void Release()
        {
            _pTimer.Stop();
        }
    }
}
