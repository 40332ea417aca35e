/*
 * Lists nearby and recent rooms and starts pairing from a click, a typed address or a room code.
 * Nearby rooms come first from the manager's current list, then from its detection event; recent
 * rooms reload each time the view becomes visible. Each start sets ViewUtils.PairFrom, clears the
 * error text and navigates while this view is current, so MoveBackView returns here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using RealPresenceContent.Model;
using RealPresenceContent.Model.Hendrix;
using RealPresenceContent.Model.PairHistory;
using RealPresenceContent.Model.Pholio.JsonData;
using RealPresenceContent.Utilities;

namespace RealPresenceContent.View
{
    /// <summary>
    /// The rooms nearby, the recent rooms, an address box, a room-code box and the last error.
    /// </summary>
    public partial class DeviceListView : UserControl
    {
        public DeviceListView()
        {
            InitializeComponent();
            // ToList gives the list its own copy, so later changes to the manager's list do not
            // reach it until the next detection event.
            nearbyList.ItemsSource = ModuleContext.Instance.HendrixManager.DectedHendixInfoList.ToList();
            ModuleContext.Instance.HendrixManager.HendrixDetected += HendrixManager_HendrixDetected;
            IsVisibleChanged += DeviceListView_IsVisibleChanged;
        }

        public void ShowError(string message)
        {
            errorText.Text = message;
        }

        /// <summary>
        /// The manager raises this off the UI thread.
        /// </summary>
        private void HendrixManager_HendrixDetected(object sender, HendrixListEventArgs e)
        {
            // The list is copied on the raising thread, so the UI thread binds to a snapshot that
            // the manager cannot change afterwards.
            List<HendrixInfo> rooms = e.HendrixList.ToList();
            Dispatcher.BeginInvoke(new Action(() => nearbyList.ItemsSource = rooms));
        }

        private void DeviceListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                try
                {
                    // A failed load is logged and the list keeps the items it had.
                    recentList.ItemsSource = ModuleContext.Instance.HistoryPairManager.GetRecentPairList();
                }
                catch (Exception ex)
                {
                    LogManager.Exception(ex);
                }
            }
        }

        private void NearbyRoom_Click(object sender, RoutedEventArgs e)
        {
            ViewUtils.PairFrom = PairFrom.AUTO;
            StartPair((HendrixInfo)((FrameworkElement)sender).DataContext);
        }

        private void RecentRoom_Click(object sender, RoutedEventArgs e)
        {
            PairHistoryInfo info = (PairHistoryInfo)((FrameworkElement)sender).DataContext;
            ViewUtils.PairFrom = PairFrom.RECENT;
            // A history record carries only an address and a name, so a plain BaseDeviceInfo is
            // built from them.
            StartPair(new BaseDeviceInfo() { IpAddress = info.DeviceIp, Name = info.RoomName });
        }

        private void StartPair(BaseDeviceInfo device)
        {
            LogManager.Debug("DeviceListView::StartPair {0}", device.IpAddress);
            ShowError(string.Empty);
            // Navigation comes before StartPair so the pairing view is showing, and the device
            // list is kept as the view to return to.
            ViewUtils.NavigateToTargetView(CentralViewType.PairingView, null);
            ViewUtils.WPFWindow().pairingView.ViewModel.StartPair(device);
        }

        private void Address_Click(object sender, RoutedEventArgs e)
        {
            ViewUtils.PairFrom = PairFrom.MANUAL;
            ShowError(string.Empty);
            // The trimmed text is passed even when empty; any non-null address makes the PPCIP
            // view reset its status and take that address.
            ViewUtils.InitializePpcipView(true, addressBox.Text.Trim());
        }

        /// <summary>
        /// Finds the location of the room code in the cloud and pairs with the first one found.
        /// </summary>
        private void RoomCode_Click(object sender, RoutedEventArgs e)
        {
            int locatorId;
            // Only an integer code is searched; for example " 123 " trims to 123, while "12a"
            // shows the not-found text without any search.
            if (!int.TryParse(roomCodeBox.Text.Trim(), out locatorId))
            {
                ShowError(StringUtils.GetString("PPA_ROOM_CODE_NOT_FOUND"));
                return;
            }
            ViewUtils.PairFrom = PairFrom.MANUAL;
            ShowError(string.Empty);
            // The cloud search runs on a worker thread; the ViewUtils calls inside dispatch to the
            // UI thread.
            Task.Run(() =>
            {
                try
                {
                    List<Location> locations = ModuleContext.Instance.PholioManager.SearchByLocatorId(locatorId);
                    if (locations == null || locations.Count == 0)
                    {
                        ViewUtils.NotifyErrorToDeviceListView(StringUtils.GetString("PPA_ROOM_CODE_NOT_FOUND"));
                        return;
                    }
                    ViewUtils.NavigateToTargetView(CentralViewType.PairingView, null);
                    ViewUtils.WPFWindow().pairingView.ViewModel.StartPair(locations[0]);
                }
                catch (Exception ex)
                {
                    LogManager.Exception(ex);
                    ViewUtils.MoveBackLastView(StringUtils.GetString("PPA_PPCIP_ERROR_CONNECTION_FAILED"));
                }
            });
        }
    }
}
