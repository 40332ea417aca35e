/*
 * Loads a beacon scanner library by reflection at run time and re-raises its notifications as this
 * program's own events. One BeaconEngine, built by the static field initializer, finds the scanner
 * type and binds the scanner's two events to the static handlers at the end of the class. It then
 * calls the scanner's Initialize, and StartBeaconScan and StopBeaconScan invoke cached methods on
 * that same scanner object. Because the handlers are static, they reach subscribers through the
 * shared _engine field. Below Windows 10 nothing is loaded, and start or stop calls log an
 * exception and return false.
 */
using System;
using System.Reflection;
using RealPresenceContent.ServiceEngine;
using RealPresenceContent.Utilities;

namespace RealPresenceContent.ServiceEngine
{
    public class BeaconDetectedEventArgs : EventArgs
    {
        public BeaconDetectedEventArgs(string name, short rssi, byte[] payLoad)
        {
            Name = name;
            Rssi = rssi;
            PayloadData = payLoad;
        }

        public string Name { get; private set; }
        public short Rssi { get; private set; }
        public byte[] PayloadData { get; private set; }
    }

    public class BeaconEngine : IBeaconEngine
    {
        public event EventHandler<BeaconDetectedEventArgs> BeaconDetected;
        public event EventHandler<EventArgs> BluetoothTurnedOff;
        public event EventHandler<EventArgs> BluetoothIsRunning;

        private object _iBeaconScannerClassObj;
        private MethodInfo _Initialize;
        private MethodInfo _StartScanAsync;
        private MethodInfo _StopScanAsync;
        private MethodInfo _IsRunning;
        private EventInfo _iBeaconDetected;
        private EventInfo _bluetoothTurnedOff;

        /// <summary>
        /// Set by a static field initializer, so the private constructor and the library load run
        /// once per application domain.
        /// </summary>
        private static BeaconEngine _engine = new BeaconEngine();

        public static BeaconEngine Instance()
        {
            return _engine;
        }

        private BeaconEngine()
        {
            // The result of Initialize is dropped; a failed load shows only in the log and in
            // false returns from the scan methods.
            if (WindowsUtil.IsWindows10OrGreater)
            {
                Initialize();
            }
        }

        private bool Initialize()
        {
            bool bRet = false;
            try
            {
                // The library is loaded from the application folder, whatever the current
                // directory is.
                Type type = Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iBeaconScanDll.dll")).GetType("iBeaconScanDll.iBeaconScanner");
                // Create instance of class           
                _iBeaconScannerClassObj = Activator.CreateInstance(type);
                // get method info of iBeaconScanner class
                _StartScanAsync = type.GetMethod("StartScanAsync");
                _StopScanAsync = type.GetMethod("StopScanAsync");
                _Initialize = type.GetMethod("Initialize");
                _IsRunning = type.GetMethod("IsRunning");

                // subscribe event of BeaconDetected 
                _iBeaconDetected = type.GetEvent("iBeaconDetected");
                // The handler is found by name and by this exact parameter list, so
                // Scanner_iBeaconDetected and Bluetooth_TurnedOff must stay public with an
                // (object, EventArgs) signature.
                Type[] paramsIBeaconDetected = { typeof(Object), typeof(EventArgs) };
                MethodInfo handlerIBeaconDetected = this.GetType().GetMethod("Scanner_iBeaconDetected", paramsIBeaconDetected);
                // The null target binds a static method. Binding works when the scanner's handler
                // type passes arguments derived from EventArgs, since a delegate may bind to a
                // method whose parameter types are less specific.
                Delegate eventDelegateIBeaconDetected = Delegate.CreateDelegate(_iBeaconDetected.EventHandlerType, null, handlerIBeaconDetected);
                _iBeaconDetected.AddEventHandler(_iBeaconScannerClassObj, eventDelegateIBeaconDetected);

                // subscribe event of BluetoothTurnedOff 
                _bluetoothTurnedOff = type.GetEvent("BluetoothTurnedOff");
                Type[] paramsBluetoothTurnedOff = { typeof(Object), typeof(EventArgs) };
                MethodInfo handlerBluetoothTurnedOff = this.GetType().GetMethod("Bluetooth_TurnedOff", paramsBluetoothTurnedOff);
                Delegate eventDelegateBluetoothTurnedOff = Delegate.CreateDelegate(_bluetoothTurnedOff.EventHandlerType, null, handlerBluetoothTurnedOff);
                _bluetoothTurnedOff.AddEventHandler(_iBeaconScannerClassObj, eventDelegateBluetoothTurnedOff);

                // Called only after both handlers are attached, so events raised from this point
                // on already reach them.
                _Initialize.Invoke(_iBeaconScannerClassObj, null);
                bRet = true;
            }
            catch (Exception exception)
            {
                LogManager.Exception(exception);
            }

            return bRet;
        }

        public bool StartBeaconScan()
        {
            bool bRet = false;
            try
            {         
                // Whatever the scanner method returns is discarded, so true only means the call
                // returned without throwing, not that scanning is running.
                _StartScanAsync.Invoke(_iBeaconScannerClassObj, null);
                
                bRet = true;
            }
            catch (Exception exception)
            {
                LogManager.Exception(exception);
            }
            return bRet;
        }

        public bool StopBeaconScan()
        {
            bool bRet = false;
            try
            {
                _StopScanAsync.Invoke(_iBeaconScannerClassObj, null);

                bRet = true;
            }
            catch (Exception exception)
            {
                LogManager.Exception(exception);
            }
            return bRet;
        }

        public static void Scanner_iBeaconDetected(Object sender, EventArgs args)
        {
            try
            {
                if (_engine.BeaconDetected != null)
                {
                    // The properties are read by name from the library's arguments object. The
                    // unboxing cast to short succeeds only if Rssi is boxed as a short; any other
                    // type throws, is logged below, and no event is raised.
                    string name = Convert.ToString(args.GetType().GetProperty("Name").GetValue(args, null));
                    short rssi = (short)args.GetType().GetProperty("Rssi").GetValue(args, null);
                    byte[] payLoad = (byte[])args.GetType().GetProperty("PayloadData").GetValue(args, null);

                    BeaconDetectedEventArgs info = new BeaconDetectedEventArgs(name, rssi, payLoad);
                    _engine.BeaconDetected(_engine, info);
                }

                // A detection shows the radio is working, so this fires after every detection,
                // even when BeaconDetected has no subscribers.
                if (_engine.BluetoothIsRunning != null)
                {
                    _engine.BluetoothIsRunning(_engine, new EventArgs());
                }
            }
            catch (Exception exception)
            {
                LogManager.Exception(exception);
            }
        }

        public static void Bluetooth_TurnedOff(Object sender, EventArgs args)
        {
            // There is no try/catch here, so an exception from a subscriber propagates into the
            // scanner library code that raised the event.
            if (_engine.BluetoothTurnedOff != null)
            {
                _engine.BluetoothTurnedOff(_engine, new EventArgs());
            }
        }
    }
}
