// Stand-in for the WinRT Bluetooth LE API (Windows.Devices.Bluetooth, .Advertisement,
// Windows.Devices.Radios, Windows.Foundation, Windows.Storage.Streams) that iBeaconScanDll
// compiles against. Only the members iBeaconScanDll calls are declared. The radio is a UDP
// socket on 127.0.0.1, port from the environment variable BLE_RADIO_PORT (default 45454): each
// datagram is one advertisement (6-byte address, 1 signed byte RSSI, then BLE AD structures:
// 0x09 complete local name, 0xFF manufacturer data), or the text RADIO OFF / RADIO ON.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices;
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

    /// <summary>
    /// A buffer over a byte array of its own.
    /// </summary>
    internal sealed class ByteBuffer : IBuffer
    {
        internal ByteBuffer(byte[] bytes)
        {
            Bytes = bytes;
        }

        internal byte[] Bytes { get; private set; }

        public uint Length
        {
            get { return (uint)Bytes.Length; }
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        /// <summary>
        /// Copies the buffer's bytes into a new array.
        /// </summary>
        public static byte[] ToArray(this IBuffer source)
        {
            return (byte[])((ByteBuffer)source).Bytes.Clone();
        }
    }
}

namespace Windows.Devices
{
    using Windows.Devices.Bluetooth.Advertisement;
    using Windows.Devices.Radios;

    /// <summary>
    /// The radio of one UDP port on 127.0.0.1, shared by every watcher and radio of the process
    /// that uses that port. One background thread receives the datagrams and hands each to all of
    /// them.
    /// </summary>
    internal sealed class UdpRadio
    {
        private const int DefaultPort = 45454;
        private static readonly Dictionary<int, UdpRadio> s_radios = new Dictionary<int, UdpRadio>();

        private readonly UdpClient m_client;

        /// <summary>
        /// Raised on the receive thread with each advertisement.
        /// </summary>
        internal event Action<BluetoothLEAdvertisementReceivedEventArgs> AdvertisementReceived;

        /// <summary>
        /// Raised on the receive thread when the radio is switched off or on.
        /// </summary>
        internal event Action<bool> StateChanged;

        private UdpRadio(int port)
        {
            m_client = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            IsOn = true;
            Radio = new Radio(this);
            Thread thread = new Thread(ReceiveLoop);
            thread.IsBackground = true;
            thread.Name = "BLE radio " + port;
            thread.Start();
        }

        internal bool IsOn { get; private set; }

        /// <summary>
        /// The one Bluetooth radio of this port.
        /// </summary>
        internal Radio Radio { get; private set; }

        /// <summary>
        /// The radio of the port BLE_RADIO_PORT names now, opened on first use.
        /// </summary>
        internal static UdpRadio FromEnvironment()
        {
            int port;
            if (!int.TryParse(Environment.GetEnvironmentVariable("BLE_RADIO_PORT"), out port))
            {
                port = DefaultPort;
            }

            lock (s_radios)
            {
                UdpRadio radio;
                if (!s_radios.TryGetValue(port, out radio))
                {
                    radio = new UdpRadio(port);
                    s_radios.Add(port, radio);
                }
                return radio;
            }
        }

        private void ReceiveLoop()
        {
            while (true)
            {
                try
                {
                    IPEndPoint from = null;
                    byte[] datagram = m_client.Receive(ref from);
                    string text = Encoding.ASCII.GetString(datagram);
                    if (text == "RADIO OFF" || text == "RADIO ON")
                    {
                        bool on = text == "RADIO ON";
                        if (on != IsOn)
                        {
                            IsOn = on;
                            StateChanged?.Invoke(on);
                        }
                    }
                    else if (IsOn && datagram.Length >= 7)
                    {
                        AdvertisementReceived?.Invoke(Parse(datagram));
                    }
                }
                catch (ThreadAbortException)
                {
                    // The process is ending.
                    return;
                }
                catch (Exception ex)
                {
                    // A listener's fault must not end the radio.
                    Console.Error.WriteLine(ex);
                }
            }
        }

        /// <summary>
        /// Reads the address (most significant byte first), the RSSI and the AD structures; a
        /// structure cut short ends the advertisement.
        /// </summary>
        private static BluetoothLEAdvertisementReceivedEventArgs Parse(byte[] datagram)
        {
            ulong address = 0;
            for (int i = 0; i < 6; i++)
            {
                address = (address << 8) | datagram[i];
            }
            short rssi = (sbyte)datagram[6];

            string localName = string.Empty;
            List<BluetoothLEManufacturerData> manufacturerData = new List<BluetoothLEManufacturerData>();
            int pos = 7;
            while (pos < datagram.Length)
            {
                int length = datagram[pos];
                if (length == 0 || pos + 1 + length > datagram.Length)
                {
                    break;
                }
                byte type = datagram[pos + 1];
                int dataStart = pos + 2;
                int dataLength = length - 1;
                if (type == 0x09)
                {
                    localName = Encoding.UTF8.GetString(datagram, dataStart, dataLength);
                }
                else if (type == 0xFF && dataLength >= 2)
                {
                    ushort companyId = (ushort)(datagram[dataStart] | (datagram[dataStart + 1] << 8));
                    byte[] data = new byte[dataLength - 2];
                    Array.Copy(datagram, dataStart + 2, data, 0, data.Length);
                    manufacturerData.Add(new BluetoothLEManufacturerData(companyId, new ByteBuffer(data)));
                }
                pos += 1 + length;
            }

            return new BluetoothLEAdvertisementReceivedEventArgs(address, rssi,
                new BluetoothLEAdvertisement(localName, manufacturerData));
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

    /// <summary>
    /// The Bluetooth radio of one UDP port; its state follows the RADIO OFF / RADIO ON datagrams.
    /// </summary>
    public class Radio
    {
        private readonly UdpRadio m_udpRadio;

        public event TypedEventHandler<Radio, object> StateChanged;

        internal Radio(UdpRadio udpRadio)
        {
            m_udpRadio = udpRadio;
            m_udpRadio.StateChanged += on => StateChanged?.Invoke(this, null);
        }

        public RadioKind Kind
        {
            get { return RadioKind.Bluetooth; }
        }

        public RadioState State
        {
            get { return m_udpRadio.IsOn ? RadioState.On : RadioState.Off; }
        }

        public static Task<RadioAccessStatus> RequestAccessAsync()
        {
            return Task.FromResult(RadioAccessStatus.Allowed);
        }

        /// <summary>
        /// Gives the one Bluetooth radio of the port BLE_RADIO_PORT names.
        /// </summary>
        public static Task<IReadOnlyList<Radio>> GetRadiosAsync()
        {
            IReadOnlyList<Radio> radios = new List<Radio> { UdpRadio.FromEnvironment().Radio };
            return Task.FromResult(radios);
        }
    }
}

namespace Windows.Devices.Bluetooth.Advertisement
{
    using Windows.Devices.Bluetooth;

    public enum BluetoothLEAdvertisementWatcherStatus { Created = 0, Started = 1, Stopping = 2, Stopped = 3, Aborted = 4 }

    public class BluetoothLEManufacturerData
    {
        internal BluetoothLEManufacturerData(ushort companyId, IBuffer data)
        {
            CompanyId = companyId;
            Data = data;
        }

        public ushort CompanyId { get; private set; }
        public IBuffer Data { get; private set; }
    }

    public class BluetoothLEAdvertisement
    {
        internal BluetoothLEAdvertisement(string localName, IList<BluetoothLEManufacturerData> manufacturerData)
        {
            LocalName = localName;
            ManufacturerData = manufacturerData;
        }

        public string LocalName { get; private set; }
        public IList<BluetoothLEManufacturerData> ManufacturerData { get; private set; }
    }

    public class BluetoothLEAdvertisementReceivedEventArgs
    {
        internal BluetoothLEAdvertisementReceivedEventArgs(ulong address, short rssi, BluetoothLEAdvertisement advertisement)
        {
            BluetoothAddress = address;
            RawSignalStrengthInDBm = rssi;
            Advertisement = advertisement;
        }

        public ulong BluetoothAddress { get; private set; }
        public short RawSignalStrengthInDBm { get; private set; }
        public BluetoothLEAdvertisement Advertisement { get; private set; }
    }

    public class BluetoothLEAdvertisementWatcherStoppedEventArgs
    {
        internal BluetoothLEAdvertisementWatcherStoppedEventArgs(BluetoothError error)
        {
            Error = error;
        }

        public BluetoothError Error { get; private set; }
    }

    /// <summary>
    /// Receives the advertisements of the radio of the port BLE_RADIO_PORT names when it is
    /// created, while started. The radio going off aborts it with RadioNotAvailable.
    /// </summary>
    public class BluetoothLEAdvertisementWatcher
    {
        private readonly UdpRadio m_udpRadio = UdpRadio.FromEnvironment();
        private readonly object m_lock = new object();

        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received;
        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementWatcherStoppedEventArgs> Stopped;

        public BluetoothLEAdvertisementWatcherStatus Status { get; private set; } = BluetoothLEAdvertisementWatcherStatus.Created;

        public void Start()
        {
            lock (m_lock)
            {
                if (!m_udpRadio.IsOn)
                {
                    Status = BluetoothLEAdvertisementWatcherStatus.Aborted;
                }
                else
                {
                    m_udpRadio.AdvertisementReceived += OnAdvertisementReceived;
                    m_udpRadio.StateChanged += OnRadioStateChanged;
                    Status = BluetoothLEAdvertisementWatcherStatus.Started;
                    return;
                }
            }
            Stopped?.Invoke(this, new BluetoothLEAdvertisementWatcherStoppedEventArgs(BluetoothError.RadioNotAvailable));
        }

        public void Stop()
        {
            Halt(BluetoothLEAdvertisementWatcherStatus.Stopped, BluetoothError.Success);
        }

        private void Halt(BluetoothLEAdvertisementWatcherStatus status, BluetoothError error)
        {
            lock (m_lock)
            {
                if (Status != BluetoothLEAdvertisementWatcherStatus.Started)
                {
                    return;
                }
                m_udpRadio.AdvertisementReceived -= OnAdvertisementReceived;
                m_udpRadio.StateChanged -= OnRadioStateChanged;
                Status = status;
            }
            Stopped?.Invoke(this, new BluetoothLEAdvertisementWatcherStoppedEventArgs(error));
        }

        private void OnAdvertisementReceived(BluetoothLEAdvertisementReceivedEventArgs args)
        {
            Received?.Invoke(this, args);
        }

        private void OnRadioStateChanged(bool on)
        {
            if (!on)
            {
                Halt(BluetoothLEAdvertisementWatcherStatus.Aborted, BluetoothError.RadioNotAvailable);
            }
        }
    }
}
