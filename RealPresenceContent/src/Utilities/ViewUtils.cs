using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using RealPresenceContent.Model;
using RealPresenceContent.Model.Hendrix;
using RealPresenceContent.Model.SmartPairing;
using RealPresenceContent.Model.SmartPairing.PPCIP;
using RealPresenceContent.View;
using RealPresenceContent.ViewModel;

namespace RealPresenceContent.Utilities
{
    /// <summary>
    /// Navigation between the main window's views and the window facts the views share. The view
    /// models call it from worker threads too, so each call runs on the UI thread.
    /// </summary>
    public static class ViewUtils
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_APPWINDOW = 0x00040000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newLong);

        /// <summary>
        /// The view pairing started from (the device list or the PPCIP view); MoveBackView returns
        /// to it.
        /// </summary>
        private static CentralViewType m_lastViewType = CentralViewType.DeviceListView;

        public static PairFrom PairFrom { get; set; }
        public static bool IsLocalContentStoppedByUser { get; set; }
        public static bool IsUserUnpair { get; set; }
        public static int ShareAppHwnd { get; set; } = -1;
        public static int ShareMonitorIndex { get; set; } = -1;

        /// <summary>
        /// Right-handed users get menus dropping to the left of their hand.
        /// </summary>
        public static bool IsRightHanded
        {
            get { return SystemParameters.MenuDropAlignment; }
        }

        public static IntPtr MainWindowHandlePtr
        {
            get
            {
                IntPtr handle = IntPtr.Zero;
                OnUIThread(() => handle = new WindowInteropHelper(WPFWindow()).Handle);
                return handle;
            }
        }

        public static MainWindow WPFWindow()
        {
            return Application.Current.Dispatcher.Invoke(() => Application.Current.MainWindow as MainWindow);
        }

        private static void OnUIThread(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }

        public static void MoveBackView()
        {
            LogManager.Debug("ViewUtils::MoveBackView to {0}", m_lastViewType);
            OnUIThread(() => WPFWindow().ShowView(m_lastViewType));
        }

        /// <summary>
        /// Moves back and shows the message (empty clears it) on the device list.
        /// </summary>
        public static void MoveBackLastView(string message)
        {
            MoveBackView();
            NotifyErrorToDeviceListView(message);
        }

        public static void NotifyErrorToDeviceListView(string message)
        {
            OnUIThread(() => WPFWindow().deviceListView.ShowError(message));
        }

        /// <summary>
        /// Hands the manual-input flag (and an address, when given) to the PPCIP view and shows it.
        /// </summary>
        public static void InitializePpcipView(bool isManualInput, object parameter)
        {
            OnUIThread(() =>
            {
                WPFWindow().ppcipView.Initialize(isManualInput, parameter as string);
                if (WPFWindow().CurrentViewType != CentralViewType.PPCIPView)
                {
                    NavigateToTargetView(CentralViewType.PPCIPView, null);
                }
            });
        }

        /// <summary>
        /// Shows the view for the type. Leaving the device list or the PPCIP view keeps it as the
        /// view MoveBackView returns to; the pairing steps in between are not kept.
        /// </summary>
        public static void NavigateToTargetView(CentralViewType viewType, object parameter)
        {
            OnUIThread(() =>
            {
                MainWindow window = WPFWindow();
                if (window.CurrentViewType == CentralViewType.DeviceListView || window.CurrentViewType == CentralViewType.PPCIPView)
                {
                    m_lastViewType = window.CurrentViewType;
                }
                window.ShowView(viewType);
            });
        }

        /// <summary>
        /// The PIN view for ending a room's session.
        /// </summary>
        public static void InitializePinCodeView(HendrixInfo device, bool isManualInput, bool isEndSession)
        {
            InitializePinCodeView(new DeviceInfo(device), isManualInput, isEndSession);
        }

        public static void InitializePinCodeView(DeviceInfo device, bool isManualInput, bool isEndSession)
        {
            OnUIThread(() => WPFWindow().pinCodeView.Initialize(device, isManualInput, isEndSession));
        }

        public static void InitializePassWordView(DeviceInfo device, bool isManualInput)
        {
            OnUIThread(() => WPFWindow().passwordView.Initialize(device));
        }

        /// <summary>
        /// The device is a HendrixInfo or a LegacyDeviceInfo.
        /// </summary>
        public static void InitializeSignInModePinCodeView(BaseDeviceInfo device)
        {
            OnUIThread(() => WPFWindow().signInModePinCodeView.Initialize(device));
        }

        public static void InitializeSignInModePasswordView(LegacyDeviceInfo device)
        {
            OnUIThread(() => WPFWindow().signInModePasswordView.Initialize(device));
        }

        /// <summary>
        /// Stops any sharing, disconnects, ends a cloud pairing, closes the room's websocket and
        /// returns to the device list.
        /// </summary>
        public static void Unpair()
        {
            LogManager.DebugMethodEnter();
            try
            {
                MainWindow window = WPFWindow();
                if (window.ToolBar != null)
                {
                    window.ToolBar.stopContent_Click(window.ToolBar, null);
                }
                else if (PPCIPManager.SharedInstance().CurrentPlayContentStatus != PlayContentStatus.Stopped)
                {
                    PPCIPManager.SharedInstance().StopPlayingContent();
                }
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }

            try
            {
                SmartPairingManager.SharedInstance().Disconnect();
                ModuleContext.Instance.PholioManager.CalcelPairing();
                ModuleContext.Instance.HendrixManager.CloseWebSocket();
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }

            NavigateToTargetView(CentralViewType.DeviceListView, null);
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Gives the window the tool-window style, which keeps it out of Alt+Tab.
        /// </summary>
        public static void HideWindowFromAltTabSelection(IntPtr hwnd)
        {
            int style = GetWindowLong(hwnd, GWL_EXSTYLE);
            SetWindowLong(hwnd, GWL_EXSTYLE, (style | WS_EX_TOOLWINDOW) & ~WS_EX_APPWINDOW);
        }

        /// <summary>
        /// Device pixels to WPF units, by the main window's DPI.
        /// </summary>
        public static void ConvertCoordinates(Rect source, ref Rect target)
        {
            Rect converted = source;
            OnUIThread(() =>
            {
                Matrix fromDevice = PresentationSource.FromVisual(WPFWindow()).CompositionTarget.TransformFromDevice;
                converted = Rect.Transform(source, fromDevice);
            });
            target = converted;
        }
    }
}
