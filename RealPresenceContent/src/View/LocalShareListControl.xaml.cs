/*
 * Lists the local monitors and other processes' titled main windows and starts sharing the one
 * clicked. Each refresh keeps existing items where it can, so their sent marks stay. A click
 * records the target in ViewUtils, marks the item, ensures the sharing toolbar exists, asks
 * SharingManager to share, then shows or closes the toolbar by the outcome. For a window,
 * ShareBorderDrawing lays a topmost transparent frame over it, and a timer moves the frame with it
 * until ClearDrawing or the next share removes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using RealPresenceContent.Model.SmartPairing;
using RealPresenceContent.Utilities;
using RealPresenceContent.ViewModel;

namespace RealPresenceContent.View
{
    /// <summary>
    /// The local monitors and application windows; choosing one shares it to the room.
    /// </summary>
    public partial class LocalShareListControl : UserControl
    {
        /// <summary>
        /// A border drawn around a shared application window and kept on it.
        /// </summary>
        public class ShareBorderDrawing
        {
            /// <summary>
            /// A sequential layout of four ints matches the rectangle GetWindowRect fills, in
            /// screen pixels.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct RECT
            {
                public int Left, Top, Right, Bottom;
            }

            [DllImport("user32.dll")]
            private static extern bool GetWindowRect(IntPtr hwnd, out RECT rect);

            /// <summary>
            /// Moves the border with the window while it is drawn.
            /// </summary>
            public DispatcherTimer refreshTimer;
            /// <summary>
            /// True from the end of Draw until Clear.
            /// </summary>
            public bool HasBorders;
            private Window m_borderWindow;
            /// <summary>
            /// The shared window's handle, read again on each placement.
            /// </summary>
            private IntPtr m_hwnd;

            public void Draw(IntPtr hwnd)
            {
                // Clearing first keeps at most one frame and one running timer, even when Draw is
                // called twice.
                Clear();
                m_hwnd = hwnd;
                m_borderWindow = new Window()
                {
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = Brushes.Transparent,
                    BorderBrush = Brushes.LimeGreen,
                    BorderThickness = new Thickness(4),
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    Topmost = true,
                    IsHitTestVisible = false,
                };
                // The handle exists only once the source is initialized, so the tool-window style
                // is set here, before the frame first shows.
                m_borderWindow.SourceInitialized += (s, e) => ViewUtils.HideWindowFromAltTabSelection(new WindowInteropHelper((Window)s).Handle);
                // Placing before Show lets the frame appear over the window instead of at a
                // default spot.
                PlaceOnWindow();
                m_borderWindow.Show();
                HasBorders = true;

                // Every 500 ms the frame follows the window, so a moved or resized window is
                // outlined again within half a second.
                refreshTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500) };
                refreshTimer.Tick += (s, e) => PlaceOnWindow();
                refreshTimer.Start();
            }

            public void Clear()
            {
                if (refreshTimer != null)
                {
                    // The timer is stopped, not dropped; the next Draw makes a new one.
                    refreshTimer.Stop();
                }
                if (m_borderWindow != null)
                {
                    m_borderWindow.Close();
                    m_borderWindow = null;
                }
                HasBorders = false;
            }

            private void PlaceOnWindow()
            {
                RECT rect;
                // If the handle no longer names a window, GetWindowRect fails and the frame stays
                // where it was.
                if (m_borderWindow == null || !GetWindowRect(m_hwnd, out rect))
                {
                    return;
                }
                // Win32 gives edges and Rect wants a size: edges 100,50,700,450 give a 600 by 400
                // rect at 100,50.
                Rect bounds = new Rect(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
                // Converted from device pixels to WPF units; at 150% scaling that rect becomes 400
                // by 266.7 at 66.7,33.3.
                ViewUtils.ConvertCoordinates(bounds, ref bounds);
                m_borderWindow.Left = bounds.Left;
                m_borderWindow.Top = bounds.Top;
                m_borderWindow.Width = bounds.Width;
                m_borderWindow.Height = bounds.Height;
            }
        }

        /// <summary>
        /// Observable, so adding and removing items updates the bound lists while the kept items
        /// stay in place.
        /// </summary>
        private ObservableCollection<MonitorInfo> m_monitors = new ObservableCollection<MonitorInfo>();
        private ObservableCollection<ApplicationInfo> m_applications = new ObservableCollection<ApplicationInfo>();

        public LocalShareListControl()
        {
            InitializeComponent();
            monitorList.ItemsSource = m_monitors;
            applicationList.ItemsSource = m_applications;
            IsVisibleChanged += LocalShareListControl_IsVisibleChanged;
        }

        public ShareBorderDrawing DrawingObject { get; } = new ShareBorderDrawing();

        /// <summary>
        /// The share has ended: the border goes and no item is marked as sent.
        /// </summary>
        public void ClearDrawing()
        {
            DrawingObject.Clear();
            // Cast lifts the monitors to the common base, so both lists can be walked in one loop.
            foreach (CommonAppMonInfo item in m_monitors.Cast<CommonAppMonInfo>().Concat(m_applications))
            {
                item.IsSend = false;
            }
        }

        private void LocalShareListControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                RefreshLists();
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshLists();
        }

        /// <summary>
        /// Monitors are listed again only when their number changed; windows that closed leave and
        /// new ones join, so the items kept keep their state.
        /// </summary>
        private void RefreshLists()
        {
            System.Windows.Forms.Screen[] screens = DeviceUtils.GetScreens();
            // With two items and three screens the list is rebuilt as Monitor 1 to 3, with Index 0
            // to 2; an equal count keeps the old items, even if the screens changed.
            if (m_monitors.Count != screens.Length)
            {
                m_monitors.Clear();
                for (int i = 0; i < screens.Length; i++)
                {
                    m_monitors.Add(new MonitorInfo() { MonitorName = "Monitor " + (i + 1), Index = i });
                }
            }

            int ownProcessId = Process.GetCurrentProcess().Id;
            List<ApplicationInfo> windows = new List<ApplicationInfo>();
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    // This program's own window and processes without a titled main window are
                    // left out.
                    if (process.Id != ownProcessId && process.MainWindowHandle != IntPtr.Zero && !string.IsNullOrEmpty(process.MainWindowTitle))
                    {
                        windows.Add(new ApplicationInfo(process.MainWindowHandle.ToInt32(), false, null, process.MainWindowTitle));
                    }
                }
                catch (Exception)
                {
                    // The process ended or is not ours to read.
                }
            }
            ApplicationInfoEquality equality = new ApplicationInfoEquality();
            // ToList takes the result before removing, since Except reads m_applications lazily
            // and changing it mid-enumeration would throw.
            foreach (ApplicationInfo closed in m_applications.Except(windows, equality).ToList())
            {
                m_applications.Remove(closed);
            }
            // Only windows that ApplicationInfoEquality finds new are added, so items already
            // listed keep their IsSend mark.
            foreach (ApplicationInfo opened in windows.Except(m_applications, equality).ToList())
            {
                m_applications.Add(opened);
            }
        }

        private void Share_Click(object sender, RoutedEventArgs e)
        {
            LogManager.DebugMethodEnter();
            CommonAppMonInfo item = (CommonAppMonInfo)((FrameworkElement)sender).DataContext;
            try
            {
                // The previous frame and sent marks go before the new target is recorded.
                ClearDrawing();
                ViewUtils.IsLocalContentStoppedByUser = false;
                if (item is MonitorInfo monitor)
                {
                    ViewUtils.ShareMonitorIndex = monitor.Index - 1;
                    ViewUtils.ShareAppHwnd = -1;
                }
                else
                {
                    ViewUtils.ShareAppHwnd = ((ApplicationInfo)item).HWND;
                    // The unused target is set to -1, so only one of the two names what is shared.
                    ViewUtils.ShareMonitorIndex = -1;
                }
                item.IsSend = true;
                // The toolbar is made (and subscribed) before the room is asked, so it sees the
                // first Playing and the room's first layout notice. It is shown once the start is
                // sent, as it reads the content type then; a refused start closes it again.
                MainWindow window = ViewUtils.WPFWindow();
                if (window.ToolBar == null)
                {
                    window.ToolBar = new ShareContentToolbar();
                }
                SharingManager.Instance.ShareLocalContent(item);
                // If the start did not take, the toolbar made above is closed.
                if (SharingManager.Instance.IsLocalContentSharing())
                {
                    window.ToolBar.Show();
                }
                else
                {
                    window.ToolBar.closeAppToolbar();
                }
                // Only application windows get a frame; a monitor has none.
                if (item is ApplicationInfo application)
                {
                    DrawingObject.Draw(new IntPtr(application.HWND));
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and the click ends without rethrowing.
                LogManager.Exception(ex);
            }
            LogManager.DebugMethodExit();
        }
    }
}
