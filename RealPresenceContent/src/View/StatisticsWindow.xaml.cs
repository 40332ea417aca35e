/*
 * Shows the current connection's room, address, type, version, connection status and content
 * status, read once in the constructor. The text does not change while the window stays open.
 */
using System.Windows;
using RealPresenceContent.Model.SmartPairing;

namespace RealPresenceContent.View
{
    /// <summary>
    /// The current connection's facts, as they are when the window opens.
    /// </summary>
    public partial class StatisticsWindow : Window
    {
        public StatisticsWindow()
        {
            InitializeComponent();
            SmartPairingManager manager = SmartPairingManager.SharedInstance();
            // Its fields are read directly, so the window expects a current connect item when it
            // is opened.
            ConnectItem item = manager.CurrentConnectItem;
            factsText.Text = string.Format("Room: {0}\nAddress: {1}\nDevice type: {2}\nVersion: {3}\nConnection: {4}\nContent: {5}",
                                           item.DeviceName, item.IP, item.DeviceType, item.DeviceVersion,
                                           manager.ConnectionStatus, manager.PPCIP.CurrentPlayContentStatus);
        }
    }
}
