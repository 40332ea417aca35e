using System;
using System.Windows;
using RealPresenceContent.Model;
using RealPresenceContent.Model.Hendrix;
using RealPresenceContent.View;
using RealPresenceContent.ViewModel;

namespace RealPresenceContent.Utilities
{
    /// <summary>
    /// Navigation between the main window's views and the window facts the views share.
    /// </summary>
    public static class ViewUtils
    {
        public static PairFrom PairFrom { get; set; }
        public static bool IsLocalContentStoppedByUser { get; set; }
        public static bool IsUserUnpair { get; set; }
        public static int ShareAppHwnd { get; set; } = -1;
        public static int ShareMonitorIndex { get; set; } = -1;

        public static bool IsRightHanded
        {
            get { throw new NotImplementedException(); }
        }

        public static IntPtr MainWindowHandlePtr
        {
            get { throw new NotImplementedException(); }
        }

        public static MainWindow WPFWindow()
        {
            throw new NotImplementedException();
        }

        public static void MoveBackView()
        {
            throw new NotImplementedException();
        }

        public static void MoveBackLastView(string message)
        {
            throw new NotImplementedException();
        }

        public static void NotifyErrorToDeviceListView(string message)
        {
            throw new NotImplementedException();
        }

        public static void InitializePpcipView(bool isManualInput, object parameter)
        {
            throw new NotImplementedException();
        }

        public static void NavigateToTargetView(CentralViewType viewType, object parameter)
        {
            throw new NotImplementedException();
        }

        public static void InitializePinCodeView(BaseDeviceInfo device, bool isManualInput, bool isEndSession)
        {
            throw new NotImplementedException();
        }

        public static void InitializePinCodeView(DeviceInfo device, bool isManualInput, bool isEndSession)
        {
            throw new NotImplementedException();
        }

        public static void InitializePassWordView(DeviceInfo device, bool isManualInput)
        {
            throw new NotImplementedException();
        }

        public static void InitializeSignInModePinCodeView(BaseDeviceInfo device)
        {
            throw new NotImplementedException();
        }

        public static void InitializeSignInModePasswordView(LegacyDeviceInfo device)
        {
            throw new NotImplementedException();
        }

        public static void Unpair()
        {
            throw new NotImplementedException();
        }

        public static void HideWindowFromAltTabSelection(IntPtr hwnd)
        {
            throw new NotImplementedException();
        }

        public static void ConvertCoordinates(Rect source, ref Rect target)
        {
            throw new NotImplementedException();
        }
    }
}
