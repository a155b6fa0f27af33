/*
 * Enumerates the USB devices reported by the SiUSBXp driver and wraps each one in an
 * SiUsbXpConnection that carries its serial number and a display name. A driver error, a zero
 * device count or any exception returns the list gathered so far, so callers get an empty or
 * partial list rather than a failure.
 */
using System;
using System.Collections.Generic;
using Core.ApiInterfaces;
using Symelor.Safelock.Globalization;

namespace Connection.SiUsbXp
{
    public static class DeviceFinder
    {
        /// <summary>
        /// Gets the available devices.
        /// </summary>
        /// <returns>Available Devices</returns>
        public static List<IConnection> GetAvailableDevices()
        {
            var availableDevices = new List<IConnection>();
            try
            {
                uint numOfDevices = 0;
                var ret = SiUSBXp.SI_GetNumDevices(ref numOfDevices);
                if (ret != SiUSBXp.ReturnCode.SI_SUCCESS)
                    return availableDevices;

                if (numOfDevices == 0)
                    return availableDevices;

                for (uint index = 0; index < numOfDevices; index++)
                {
                    var deviceInformation = new SiUsbXpConnection();

                    var productString = new System.Text.StringBuilder(SiUSBXp.SI_MAX_DEVICE_STRLEN);
                    // A device whose serial-number lookup fails is still listed, but with a null
                    // UsbSerialNumber.
                    if (SiUSBXp.SI_GetProductString(index, productString, SiUSBXp.SI_RETURN_SERIAL_NUMBER) ==
                        SiUSBXp.ReturnCode.SI_SUCCESS)
                    {
                        deviceInformation.UsbSerialNumber = productString.ToString();
                    }

                    var productDescription = new System.Text.StringBuilder(SiUSBXp.SI_MAX_DEVICE_STRLEN);
                    if (SiUSBXp.SI_GetProductString(index, productDescription, SiUSBXp.SI_RETURN_DESCRIPTION) ==
                        SiUSBXp.ReturnCode.SI_SUCCESS)
                    {
                        // The display name comes from a translation key; the description read
                        // above only decides whether the name is set at all.
                        deviceInformation.UsbProductName =
                            TranslationManager.Translate(
                                "USBDeviceName");
                    }

                    availableDevices.Add(deviceInformation);
                }
            }
            catch (Exception)
            {
            }
            return availableDevices;
        }
    }
}
