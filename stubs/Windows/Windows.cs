// Stand-in for the WinRT Bluetooth LE API (Windows.Devices.Bluetooth, .Advertisement,
// Windows.Devices.Radios, Windows.Foundation, Windows.Storage.Streams) that iBeaconScanDll
// compiles against. Only the members iBeaconScanDll calls are declared.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static byte[] ToArray(this IBuffer source)
        {
            throw new NotImplementedException();
        }
    }
}

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothError
    {
        Success = 0,
        RadioNotAvailable = 1,
        ResourceInUse = 2,
        DeviceNotConnected = 3,
        OtherError = 4,
        DisabledByPolicy = 5,
        NotSupported = 6,
        DisabledByUser = 7,
        ConsentRequired = 8,
        TransportNotSupported = 9,
    }
}

namespace Windows.Devices.Radios
{
    public enum RadioAccessStatus { Unspecified = 0, Allowed = 1, DeniedByUser = 2, DeniedBySystem = 3 }
    public enum RadioKind { Other = 0, WiFi = 1, MobileBroadband = 2, Bluetooth = 3, FM = 4 }
    public enum RadioState { Unknown = 0, On = 1, Off = 2, Disabled = 3 }

    public class Radio
    {
        public event TypedEventHandler<Radio, object> StateChanged;
        public RadioKind Kind { get { throw new NotImplementedException(); } }
        public RadioState State { get { throw new NotImplementedException(); } }

        public static Task<RadioAccessStatus> RequestAccessAsync()
        {
            throw new NotImplementedException();
        }

        public static Task<IReadOnlyList<Radio>> GetRadiosAsync()
        {
            throw new NotImplementedException();
        }
    }
}

namespace Windows.Devices.Bluetooth.Advertisement
{
    using Windows.Devices.Bluetooth;

    public enum BluetoothLEAdvertisementWatcherStatus { Created = 0, Started = 1, Stopping = 2, Stopped = 3, Aborted = 4 }

    public class BluetoothLEManufacturerData
    {
        public ushort CompanyId { get { throw new NotImplementedException(); } }
        public IBuffer Data { get { throw new NotImplementedException(); } }
    }

    public class BluetoothLEAdvertisement
    {
        public string LocalName { get { throw new NotImplementedException(); } }
        public IList<BluetoothLEManufacturerData> ManufacturerData { get { throw new NotImplementedException(); } }
    }

    public class BluetoothLEAdvertisementReceivedEventArgs
    {
        public ulong BluetoothAddress { get { throw new NotImplementedException(); } }
        public short RawSignalStrengthInDBm { get { throw new NotImplementedException(); } }
        public BluetoothLEAdvertisement Advertisement { get { throw new NotImplementedException(); } }
    }

    public class BluetoothLEAdvertisementWatcherStoppedEventArgs
    {
        public BluetoothError Error { get { throw new NotImplementedException(); } }
    }

    public class BluetoothLEAdvertisementWatcher
    {
        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received;
        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementWatcherStoppedEventArgs> Stopped;
        public BluetoothLEAdvertisementWatcherStatus Status { get { throw new NotImplementedException(); } }

        public void Start()
        {
            throw new NotImplementedException();
        }

        public void Stop()
        {
            throw new NotImplementedException();
        }
    }
}
