/*
 * Tracks the on/off state of the first Bluetooth radio the system reports and passes its state
 * changes on as an event. Initialize starts an asynchronous lookup and returns before the lookup
 * finishes. Until the lookup stores a radio, IsBluetoothOn throws and no event fires. If access is
 * denied or no Bluetooth radio exists, no radio is ever stored.
 */
using System;

using Windows.Devices.Bluetooth;
using Windows.Devices.Radios;

namespace iBeaconScanDll
{
    public class BluetoothStateChangedEventArgs : EventArgs
    {
        public bool IsBluetoothOn { get; set; }
        public BluetoothStateChangedEventArgs(bool isOn)
        {
            IsBluetoothOn = isOn;
        }
    }

    public class BluetoothWatcher
    {

        /// <summary>
        /// Event that bluetooth opened or closed
        /// </summary>
        public event EventHandler<BluetoothStateChangedEventArgs> BluetoothStateChanged;

        /// <summary>
        /// Initialize bluetooth check listener
        /// </summary>
        public void Initialize()
        {
            InitializeBluetoothRadio();
        }


        #region Bluetooth initialize and capture state code region
        private Radio m_bluetoothRadio;

        /// <summary>
        /// The loop stops at the first radio of kind Bluetooth, so any other Bluetooth radios are
        /// never watched.
        /// </summary>
        private async void InitializeBluetoothRadio()
        {


            var access = await Radio.RequestAccessAsync();
            if (access == RadioAccessStatus.Allowed)
            {
                var radios = await Radio.GetRadiosAsync();
                foreach (var radio in radios)
                {

                    if (radio.Kind == RadioKind.Bluetooth)
                    {
                        m_bluetoothRadio = radio;
                        m_bluetoothRadio.StateChanged += m_bluetoothRadio_StateChanged;
                        break;
                    }
                }
            }
        }

        private void m_bluetoothRadio_StateChanged(Radio sender, object args)
        {
            if (BluetoothStateChanged != null)
            {
                // The state is read from the stored field, which holds the only radio this handler
                // is subscribed to.
                BluetoothStateChanged(this, new BluetoothStateChangedEventArgs(m_bluetoothRadio.State == RadioState.On));
            }
        }

        /// <summary>
        /// Throws while no radio has been stored; otherwise returns true only when the radio state
        /// is On.
        /// </summary>
        public bool IsBluetoothOn()
        {
            bool result = false;
            if (m_bluetoothRadio != null)
            {
                if (m_bluetoothRadio.State == RadioState.On)
                {
                    result = true;
                }
                return result;
            }
            else { throw new ArgumentNullException("The bluetooth object is null!"); }

        }

        #endregion


    }
}
