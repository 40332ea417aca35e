/*
 * Listens for Bluetooth LE advertisements and raises an event for each manufacturer-data section
 * that carries a configurable company ID and matches one of two byte patterns. Initialize must run
 * first, because it creates the watcher that IsRunning, StartScanAsync and StopScanAsync
 * dereference. SetCompanyID only affects advertisements processed after the change. Local names
 * from any advertisement are cached by device address, so a beacon packet without a name is still
 * reported with the name an earlier packet carried. If the watcher stops because the radio became
 * unavailable, a separate event is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Windows.Devices.Bluetooth.Advertisement;
using Windows.Foundation;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Bluetooth;

namespace iBeaconScanDll
{
    /// <summary>
    /// Event data for one matching manufacturer section: the cached device name, the raw signal
    /// strength in dBm and the section bytes.
    /// </summary>
    public class iBeaconDetectedEventArgs : EventArgs
    {
        public string Name { get; set; }
        public Int16 Rssi { get; set; }
        public Byte[] PayloadData { get; set; }
        public iBeaconDetectedEventArgs(string name, Int16 rssi, Byte[] data)
        {
            Name = name;
            Rssi = rssi;
            // The bytes are copied element by element, so later writes to the caller's array do
            // not reach the handlers.
            PayloadData = new Byte[data.Length];
            for (int i = 0; i < PayloadData.Length; i++)
            {
                PayloadData[i] = data[i];
            }
        }
    }



    public class iBeaconScanner
    {
        /// <summary>
        /// Null until Initialize runs.
        /// </summary>
        BluetoothLEAdvertisementWatcher bleWatcher;
        /// <summary>
        /// Holds the latest non-empty local name per 64-bit device address. Entries are never
        /// removed, so the map grows with each distinct named device seen.
        /// </summary>
        Dictionary<UInt64, string> bleAddressAndNameDict = new Dictionary<UInt64, string>();

        /// <summary>
        /// A manufacturer section is examined only if it carries this company ID.
        /// </summary>
        ushort companyId = 0x004c;

        public event EventHandler<iBeaconDetectedEventArgs> iBeaconDetected;
        public event EventHandler<EventArgs> BluetoothTurnedOff;

        /// <summary>
        /// Initializes the advertisement watcher.
        /// </summary>
        public bool Initialize()
        {
            bleWatcher = new BluetoothLEAdvertisementWatcher();
            bleWatcher.Stopped += BleWatcher_Stopped;
            bleWatcher.Received += OnAdvertisementReceived;
            return true;
        }

        private void BleWatcher_Stopped(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementWatcherStoppedEventArgs args)
        {
            // Only the RadioNotAvailable error is forwarded; a stop requested through
            // StopScanAsync or any other error raises nothing.
            if (args.Error == BluetoothError.RadioNotAvailable)
            {
                if (BluetoothTurnedOff != null)
                {
                    BluetoothTurnedOff(this, new EventArgs());
                }
            }
        }

        public void SetCompanyID(ushort id)
        {
            companyId = id;
        }

        public bool IsRunning()
        {
            bool result = false;
            if (bleWatcher.Status == BluetoothLEAdvertisementWatcherStatus.Started)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Start capturing iBeacon packets from Bluetooth radio
        /// </summary>
        public bool StartScanAsync()
        {
            // Start is called only from these three states, so a call while the watcher is Started
            // or Stopping does nothing; true is returned in every case.
            if (bleWatcher.Status == BluetoothLEAdvertisementWatcherStatus.Created
                || bleWatcher.Status == BluetoothLEAdvertisementWatcherStatus.Stopped
                || bleWatcher.Status == BluetoothLEAdvertisementWatcherStatus.Aborted)
            {
                bleWatcher.Start();
            }

            return true;
        }

        /// <summary>
        /// Stop capturing iBeacon packets
        /// </summary>
        public bool StopScanAsync()
        {
            // _bleWatcher.Start() and _bleWatcher.Stop() cannot be run simultaneously, so test the watcher status before stopping.
            if (bleWatcher.Status == BluetoothLEAdvertisementWatcherStatus.Started)
            {
                bleWatcher.Stop();
            }

            return true;
        }

        // ***************************************************************************
        // Advertisement_Received
        // ***************************************************************************
        private async void OnAdvertisementReceived(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args)
        {

            // Any exception, including one thrown by an iBeaconDetected handler, ends processing
            // of this advertisement and is only written to the console, since nothing outside this
            // async void handler could observe it.
            try
            {
                #region add Bluetooth name to dictionary
                // Empty names are not stored, so a later nameless packet keeps the name cached
                // earlier.
                if (!String.IsNullOrEmpty(args.Advertisement.LocalName))
                {
                    if (bleAddressAndNameDict.ContainsKey(args.BluetoothAddress))
                    {
                        bleAddressAndNameDict[args.BluetoothAddress] = args.Advertisement.LocalName;
                    }
                    else
                    {
                        bleAddressAndNameDict.Add(args.BluetoothAddress, args.Advertisement.LocalName);
                    }
                }
                #endregion

                #region parse manufacturer data
                if (args.Advertisement.ManufacturerData.Any())
                {
                    // Only expecting a single Manufacturer Data Section with the Beacon type
                    // for our example, but iterate on all just in case...
                    foreach (var manufacturerData in args.Advertisement.ManufacturerData)
                    {
                        // The buffer is turned into a byte array once, so the byte tests below and
                        // the event data read the same copy.
                        var manufacturerDataArry = manufacturerData.Data.ToArray();
                        if (manufacturerData.CompanyId == companyId)
                        {
                            // Each test checks the length first, so a short or empty section is
                            // passed over and the other sections are still examined.
                            if ((manufacturerData.Data.Length >= 23 && manufacturerDataArry[0] == 2) 
                                || manufacturerDataArry.Length >= 4 && manufacturerDataArry[0] == 0x09 && manufacturerDataArry[1] == 0x06 && manufacturerDataArry[2] == 0x03 && manufacturerDataArry[3] == 0xCB)//CB==203
                            {
                                String deviceName = String.Empty;
                                // When no name has been cached for this address, an empty string
                                // is passed.
                                if (bleAddressAndNameDict.ContainsKey(args.BluetoothAddress))
                                {
                                    deviceName = bleAddressAndNameDict[args.BluetoothAddress];
                                }
                                // Each matching section raises its own event, so one advertisement
                                // can raise several events.
                                RaiseIBeaconDetectedEvent(deviceName, args.RawSignalStrengthInDBm, manufacturerDataArry);
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void RaiseIBeaconDetectedEvent(String name, Int16 rssi, Byte[] data)
        {
            // If there are no subscribers, no event data is built.
            if (iBeaconDetected != null)
            {
                iBeaconDetected(this, new iBeaconDetectedEventArgs(name, rssi, data));
            }
        }

    }
}
