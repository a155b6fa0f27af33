/*
 * Keeps an observable list of USB connections in step with what DeviceFinder reports, matching
 * devices by UsbSerialNumber. RefreshConnections adds newly found devices and removes missing
 * ones, and can run directly or on each tick of a DispatcherTimer started by StartAutoLookup.
 * While no connection is chosen, the first device in the list becomes CurrentConnection. If the
 * current device disappears, UsbDeviceUnplugged fires before CurrentConnection is cleared. The
 * property setters raise change notifications for data binding.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using Connection.SiUsbXp;
using Core.ApiInterfaces;
using Microsoft.Practices.Prism.ViewModel;

namespace Services.Connections {
    public class Connections : NotificationObject, IConnections
    {
        private IConnection _connection;
        private bool _isConnected;

        public Connections()
        {
            AvailableConnections = new ObservableCollection<IConnection>();
        }

        /// <summary>
        /// Update the list of available connections (Eg after a USB device is plugged in or unplugged).
        /// </summary>
        public void RefreshConnections()
        {
            var connectionsFound = DeviceFinder.GetAvailableDevices();

            foreach (var connection in connectionsFound)
            {
                // add any new USB device that was plugged-in
                if (AvailableConnections.Where(con => con.UsbSerialNumber == connection.UsbSerialNumber).Count() == 0)
                {
                    // A serial number already in the list is skipped, so a device found again on
                    // each refresh stays as the same list entry.
                    AvailableConnections.Add(connection);

                    // automatically make the first USB device the current connection, unless one is chosen
                    if (CurrentConnection == null)
                        CurrentConnection = AvailableConnections[0];
                }
            }

            // remove any USB devices that were unplugged
            for (var deviceIndex = 0; deviceIndex < AvailableConnections.Count(); deviceIndex++)
            {
                // A listed device counts as unplugged when no found device shares its serial
                // number.
                if (connectionsFound.Where(con => con.UsbSerialNumber == AvailableConnections[deviceIndex].UsbSerialNumber).Count() == 0)
                {
                    // raise event since the active USB device was unplugged
                    if (CurrentConnection != null && CurrentConnection == AvailableConnections[deviceIndex])
                    {
                        // The event is raised while CurrentConnection still holds the lost device,
                        // so handlers can still read it.
                        OnUsbDeviceUnplugged();
                        CurrentConnection = null;
                    }

                    // remove the unplugged device from the list
                    AvailableConnections.Remove(AvailableConnections[deviceIndex]);
                    // Removing an item shifts the later items down one index. With [A,B,C] and B
                    // gone at index 1, stepping back to 0 lets the loop's increment land on C at 1
                    // instead of skipping it.
                    deviceIndex--;
                }
            }
        }

        public void StartAutoLookup(TimeSpan interval)
        {
            // Only a stopped timer is set up, so a call while it runs changes nothing, not even
            // the interval.
            if ( !_autoLookupTimer.IsEnabled )
            {
                _autoLookupTimer.Tick += AutoLookupTimerTick;
                _autoLookupTimer.Interval = interval;
                _autoLookupTimer.Start();
            }
        }

        public void StopAutoLookup()
        {
            _autoLookupTimer.Stop();
        }

        public event EventHandler UsbDeviceUnplugged;
        protected virtual void OnUsbDeviceUnplugged()
        {
            EventHandler handler = UsbDeviceUnplugged;
            if ( handler != null )
            {
                handler(this, EventArgs.Empty);
            }
        }

        #region Properties

        public ObservableCollection<IConnection> AvailableConnections { get; private set; }


        /// <summary>
        /// A DispatcherTimer ticks on the dispatcher thread that created it, so timed refreshes
        /// change AvailableConnections on that thread.
        /// </summary>
        private readonly DispatcherTimer _autoLookupTimer = new DispatcherTimer();

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                _isConnected = value;
                RaisePropertyChanged(() => IsConnected);
            }
        }

        public IConnection CurrentConnection
        {
            get { return _connection; }
            set
            {
                _connection = value;
                RaisePropertyChanged(()=>CurrentConnection);
            }
        }

        #endregion

        #region Event Handlers

        private void AutoLookupTimerTick(object sender, EventArgs e)
        {
            RefreshConnections();
        }

        #endregion
    }
}
