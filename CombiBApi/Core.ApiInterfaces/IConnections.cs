/*
 * Tracks the available connections and the current one, raises an event when a USB device is
 * unplugged, and can refresh once or on a repeating interval.
 */
using System;

namespace Core.ApiInterfaces
{
    public interface IConnections
    {
        /// <summary>
        /// IsConnected is set independently of CurrentConnection.
        /// </summary>
        bool IsConnected { get; set; }

        System.Collections.ObjectModel.ObservableCollection<IConnection> AvailableConnections { get; }

        IConnection CurrentConnection { get; set; }

        event EventHandler UsbDeviceUnplugged;

        void RefreshConnections();
        void StartAutoLookup(TimeSpan interval);
        void StopAutoLookup();
    }
}
