using System;
using System.Threading;
using iBeaconScanDll;

namespace iBeaconScanExample
{
    /// <summary>
    /// Scans for the number of seconds given as the first argument (default 10) and prints each
    /// beacon, each radio change and each time Bluetooth is turned off.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            int seconds = 10;
            if (args.Length > 0 && !int.TryParse(args[0], out seconds))
            {
                Console.Error.WriteLine("usage: iBeaconScanExample [seconds]");
                return 1;
            }

            BluetoothWatcher watcher = new BluetoothWatcher();
            watcher.BluetoothStateChanged += (sender, e) =>
                Console.WriteLine("radio {0}", e.IsBluetoothOn ? "on" : "off");
            watcher.Initialize();

            iBeaconScanner scanner = new iBeaconScanner();
            scanner.iBeaconDetected += (sender, e) =>
                Console.WriteLine("beacon name={0} rssi={1} payload={2}", e.Name, e.Rssi, BitConverter.ToString(e.PayloadData));
            scanner.BluetoothTurnedOff += (sender, e) => Console.WriteLine("Bluetooth turned off");
            scanner.Initialize();
            scanner.StartScanAsync();

            Console.WriteLine("scanning for {0} s", seconds);
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            scanner.StopScanAsync();
            return 0;
        }
    }
}
