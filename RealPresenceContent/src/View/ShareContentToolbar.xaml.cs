/*
 * Runs a topmost content-sharing bar that sits centred at the top of the main window's screen,
 * slides out of view when the mouse is not over it on a five-second timer, and slides back on
 * mouse-enter or when content becomes covered. The constructor creates the view model as
 * DataContext and subscribes to window, display, room-device and play-status events; showing and
 * hiding the window adds or removes the key and layout-state handlers. Play-status changes set the
 * bar's background and cover hint, or stop sharing. Stopping ends playback on the device, closes
 * this window, unhooks its handlers and resets the shared app and monitor indices. A native zoom
 * window is shown, hidden and given a callback through imported functions, and zoom rectangles
 * reach the device only while it is connected.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Interop;
using RealPresenceContent.Utilities;
using RealPresenceContent.ViewModel.PPCIP;
using RealPresenceContent.ViewModel;
using RealPresenceContent.Model.SmartPairing;
using System.Net.NetworkInformation;
using RealPresenceContent.Model;
using RealPresenceContent.Model.Hendrix;
using RealPresenceContent.ServiceEngine;
using System.Timers;

namespace RealPresenceContent.View
{
  /// <summary>
  /// Interaction logic for ShareContentToolbar.xaml
  /// </summary>
  public partial class ShareContentToolbar : Window
  {
    /// <summary>
    /// Tooltips whose Content SetToolTip binds two-way to the VideoTooltip and MicTooltip
    /// properties of the DataContext.
    /// </summary>
    private ToolTip tooltipVideo;
    private ToolTip tooltipMic;
    /// <summary>
    /// Top of the screen area computed in setToolbarLayout, stored together with the window's Top.
    /// </summary>
    double _toolBarTopPos;

    /// <summary>
    /// Share list of whichever paired view was visible at construction; it stays null if neither
    /// was, and closeAppToolbar's catch absorbs the failed ClearDrawing call in that case.
    /// </summary>
    LocalShareListControl _localShareList;
    private ISmartPairingUIManager smartPairingUIMgr = RealPresenceContent.ViewModel.PPCIP.SmartPairingUIManager.SharedInstance();

    // R5.7.4 Win10 fix
    private static System.Windows.Media.Color rightColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#299029");
    /// <summary>
    /// The two brushes below are built from these colors once, since the colors are static.
    /// </summary>
    private static System.Windows.Media.Color errorColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#fa7a14");
    /// <summary>
    /// Diagnostic window toggled by Ctrl+Shift+L and closed whenever the toolbar becomes hidden.
    /// </summary>
    StatisticsWindow statisticsWindow;

    /// <summary>
    /// Set when the hiding storyboard starts; ShowToolBar plays the showing storyboard only while
    /// this is true, so repeated mouse-enter events do not restart it.
    /// </summary>
    private bool m_isContentBarHide = false;
    private ShareContentToolbarViewModel m_viewModel = null;
    /// <summary>
    /// Created in the Loaded handler with a five-second interval; each tick hides the bar unless
    /// the mouse is over LayoutRoot.
    /// </summary>
    private DispatcherTimer m_ContentBarDisplayTimer;
    /// <summary>
    /// Holding the delegate in a field keeps it reachable while the native zoom library may still
    /// call it, so the garbage collector does not reclaim it.
    /// </summary>
    private ZoomChangedCallBack zoomChangedCallBack;

    private Point positionBeforeHide = new Point() { X = 0, Y = 0 };
    private Dictionary<string, object> contentParam = new Dictionary<string, object>();
    /// <summary>
    /// Image sources for these brushes are set in the constructor; the green one becomes the
    /// background for play statuses other than covered or stopped.
    /// </summary>
    private ImageBrush myGreenBrush = new ImageBrush() { Stretch = Stretch.Fill };
    private ImageBrush myRedBrush = new ImageBrush() { Stretch = Stretch.Fill };
    private SolidColorBrush greenBrush = new SolidColorBrush(rightColor);
    private SolidColorBrush yellowBrush = new SolidColorBrush(errorColor);

    public ShareContentToolbar()
    {
      InitializeComponent();

      // Removing before adding leaves exactly one Loaded subscription from this constructor.
      this.Loaded -= AppToolBar_Loaded;
      this.Loaded += AppToolBar_Loaded;
      this.IsVisibleChanged += ShareContentToolbar_IsVisibleChanged;

      // The visibility handler re-subscribes these with remove-then-add, so showing the window
      // keeps a single subscription, and hiding it removes these as well.
      ModuleContext.Instance.HendrixManager.LocalFileToolBarStateChangeDetected += HendrixManager_LocalFileToolBarStateChangeDetected;
      ModuleContext.Instance.HendrixManager.LocalFileToolBarSwitchBtnEnableStateChangeDetected += HendrixManager_LocalFileToolBarSwitchBtnEnableStateChangeDetected;

      // The view model exists from here on; the Hendrix handlers and the visibility handler
      // dereference it.
      doBinding();
      registerEvents();

      // R5.7.4 Win10 fix - Allow users to split/windowed/restore a screenshare window
      myGreenBrush.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Icons/AppTopbar/normal-info-bar_724x30.png"));
      myRedBrush.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Icons/AppTopbar/covered-info-bar_724x30.png"));

      // The sign-in paired view is checked before the standalone one, and only a visible view
      // supplies the share list.
      if (ViewUtils.WPFWindow().SignInModePairedView != null && ViewUtils.WPFWindow().SignInModePairedView.Visibility == Visibility.Visible)
        _localShareList = ViewUtils.WPFWindow().SignInModePairedView.localShareList;
      else if (ViewUtils.WPFWindow().StandAlonePairedView != null && ViewUtils.WPFWindow().StandAlonePairedView.Visibility == Visibility.Visible)
        _localShareList = ViewUtils.WPFWindow().StandAlonePairedView.shareListControl;
    }

    /// <summary>
    /// Copies the device's state and restorable flag onto the view model through two synchronous
    /// UI-thread calls, so State is set before Restorable; a null argument is ignored and any
    /// exception is swallowed, which can leave only State updated.
    /// </summary>
    public void HendrixManager_LocalFileToolBarStateChangeDetected(object sender, LocalFileEventArgs e)
    {
      if (e == null) return;
      try
      {
        this.Dispatcher.Invoke(new Action(() =>
        {
          this.ViewModel.State = e.CurrentState;
        }));

        this.Dispatcher.Invoke(new Action(() =>
        {
          this.ViewModel.Restorable = e.CurrentRestorable;
        }));
      }
      catch
      {
      }
    }


    /// <summary>
    /// Sets whether the maximize/restore button is enabled on the UI thread and logs the value; a
    /// null argument is ignored and exceptions are swallowed.
    /// </summary>
    public void HendrixManager_LocalFileToolBarSwitchBtnEnableStateChangeDetected(object sender, LocalFileSwitchBtnEnableEventArgs e)
    {
      if (e == null) return;
      try
      {
        this.Dispatcher.Invoke(new Action(() =>
        {
          this.ViewModel.MaxRestoreBtnIsEnable = e.EnableState;
          LogManager.Debug("REMM LocalFileToolBarSwitchBtnEnableStateChangeDetected - MaxRestoreBtnIsEnable: " + e.EnableState.ToString());
        }));
      }
      catch
      {
      }
    }
    /// <summary>
    /// On show, sets zoom visibility and the resolution list and hooks the key and Hendrix
    /// handlers; on hide, unhooks them and closes any diagnostic window.
    /// </summary>
    private void ShareContentToolbar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if ((bool)e.NewValue)
      {
        LogManager.Debug("ShareContentToolbar became visible, position: {0},{1}", Left, Top);

        try
        {
          // The zoom button is only visible when an application, rather than a monitor, is being
          // shared.
          ContentType contentType = smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentContentType;
          if (contentType == ContentType.CONTENT_TYPE_APPLICATION)
          {
            this.m_viewModel.ZoomBtnVisibile = true;
          }
          else
          {
            this.m_viewModel.ZoomBtnVisibile = false;
          }

          int hwnd;
          // Only for application sharing to a HENDRIX device with a numeric window handle: the
          // list is rebuilt from the larger side of that window's screen. A 3840x2160 screen gives
          // 3840 ≥ 3656, so the list becomes 4K and 1080P; 2560x1440 gives 2K and 1080P; 1920x1080
          // is not over 1920, so the list is left as it was.
          if (contentType == ContentType.CONTENT_TYPE_APPLICATION &&
                smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentConnectItem.DeviceType == GsHdxDevice.DEVICE_TYPE.HENDRIX &&
                Int32.TryParse(smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentContentHWND, out hwnd))
          {
            System.Windows.Forms.Screen screen = DeviceUtils.GetScreen(hwnd);
            int max = screen.Bounds.Width > screen.Bounds.Height ? screen.Bounds.Width : screen.Bounds.Height;
            if (max > 1920)
            {
              this.m_viewModel.ResolutionList.Clear();
              if (max >= 3656)
                this.m_viewModel.ResolutionList.Add("4K");
              else
                this.m_viewModel.ResolutionList.Add("2K");
              this.m_viewModel.ResolutionList.Add("1080P");
            }
          }

          // Remove-then-add keeps a single key handler however many times the window is shown.
          this.KeyDown -= ShareContentToolbar_KeyDown;
          this.KeyDown += ShareContentToolbar_KeyDown;

          ModuleContext.Instance.HendrixManager.LocalFileToolBarStateChangeDetected -= HendrixManager_LocalFileToolBarStateChangeDetected;
          ModuleContext.Instance.HendrixManager.LocalFileToolBarStateChangeDetected += HendrixManager_LocalFileToolBarStateChangeDetected;


          ModuleContext.Instance.HendrixManager.LocalFileToolBarSwitchBtnEnableStateChangeDetected -= HendrixManager_LocalFileToolBarSwitchBtnEnableStateChangeDetected;
          ModuleContext.Instance.HendrixManager.LocalFileToolBarSwitchBtnEnableStateChangeDetected += HendrixManager_LocalFileToolBarSwitchBtnEnableStateChangeDetected;
        }
        catch (Exception ex)
        {
          LogManager.Exception(ex);
        }

        LogManager.Debug("ShareContentToolbar show: exit - LayoutControlVisible: {0} [MaxRestoreBtnIsEnable: {1}]", SharingManager.Instance.LayoutControlVisible, this.ViewModel.MaxRestoreBtnIsEnable);
      }
      else
      {
        LogManager.Debug("ShareContentToolbar hidden");

        // A hidden toolbar ignores keys and layout-state events; this also drops the subscriptions
        // made in the constructor.
        this.KeyDown -= ShareContentToolbar_KeyDown;

        ModuleContext.Instance.HendrixManager.LocalFileToolBarStateChangeDetected -= HendrixManager_LocalFileToolBarStateChangeDetected;
        ModuleContext.Instance.HendrixManager.LocalFileToolBarSwitchBtnEnableStateChangeDetected -= HendrixManager_LocalFileToolBarSwitchBtnEnableStateChangeDetected;

        if (statisticsWindow != null)
        {
          statisticsWindow.Close();
          statisticsWindow = null;
        }
      }
    }

    /// <summary>
    /// Toggles the diagnostic window on Ctrl+Shift+L; only the left Shift and left Ctrl keys are
    /// checked. A window that is no longer loaded, for example one closed directly, is replaced by
    /// a new one.
    /// </summary>
    private void ShareContentToolbar_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) && System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) && e.Key == Key.L)
      {
        if (statisticsWindow == null || !statisticsWindow.IsLoaded)
        {
          statisticsWindow = new StatisticsWindow();
          statisticsWindow.Show();
        }
        else
        {
          statisticsWindow.Close();
          statisticsWindow = null;
        }
      }
    }

    private void AppToolBar_Loaded(object sender, RoutedEventArgs e)
    {
      // The native handle only exists once the window has a source, so hiding from Alt+Tab is done
      // here rather than in the constructor.
      ViewUtils.HideWindowFromAltTabSelection(new System.Windows.Interop.WindowInteropHelper(this).Handle);
      setToolbarLayout();

      Topmost = true;
      this.Focusable = true;

      // fix for PCS-7566 - toolbar can disappear
      Taskbar.Refresh();

      // Names the sharer when the view model has an H323 display name, otherwise shows the generic
      // sharing message.
      if (String.IsNullOrEmpty(this.ViewModel.H323DisplayName))
        txtMsg.Text = StringUtils.GetString("PPA_SHOWCONTENTSHARINGMSG");
      else
        txtMsg.Text = StringUtils.GetString("PPA_SHOWCONTENT_SHARINGMSGBY") + " :  " + this.ViewModel.H323DisplayName;

      // The first hide attempt happens five seconds after load.
      m_ContentBarDisplayTimer = new DispatcherTimer();
      m_ContentBarDisplayTimer.Interval = new TimeSpan(0, 0, 5);
      m_ContentBarDisplayTimer.Tick += m_ContentBarDisplayTimer_Tick;
      m_ContentBarDisplayTimer.Start();
    }

    /// <summary>
    /// With the mouse over the bar the timer keeps running, so hiding is retried every five
    /// seconds; once hidden, the timer stays stopped until ShowToolBar restarts it.
    /// </summary>
    void m_ContentBarDisplayTimer_Tick(object sender, EventArgs e)
    {
      if (!LayoutRoot.IsMouseOver)
      {
        m_ContentBarDisplayTimer.Stop();
        HideContentBar();
      }
    }

    /// <summary>
    /// Plays the hiding storyboard and records the hidden state that ShowToolBar checks.
    /// </summary>
    private void HideContentBar()
    {
      Storyboard hideContentBar = this.FindResource("SB_Content_Sharing_Bar_Hiding") as Storyboard;
      hideContentBar.Begin();
      m_isContentBarHide = true;
    }

    private void SetToolTip()
    {
      // Two-way bindings with PropertyChanged trigger, resolved against the view model set as
      // DataContext in doBinding.
      Binding bindingTooltip = new Binding("VideoTooltip");
      bindingTooltip.Mode = BindingMode.TwoWay;
      bindingTooltip.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
      tooltipVideo.SetBinding(ContentProperty, bindingTooltip);

      bindingTooltip = new Binding("MicTooltip");
      bindingTooltip.Mode = BindingMode.TwoWay;
      bindingTooltip.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
      tooltipMic.SetBinding(ContentProperty, bindingTooltip);

      bindingTooltip = new Binding("HideConfTooltip");
      bindingTooltip.Mode = BindingMode.TwoWay;
      bindingTooltip.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
    } // End of Method SetToolTip

    /// <summary>
    /// Tooltips are styled to open to the right of their target and start closed.
    /// </summary>
    private void SetToolTipStyle(ToolTip tip)
    {
      tip.Placement = PlacementMode.Right;
      tip.Style = FindResource("ToolTipStyle") as Style;
      tip.HasDropShadow = true;
      tip.IsOpen = false;
      tip.StaysOpen = true;
    } // End of Method SetToolTipStyle

    /// <summary>
    /// Each handler is removed before being added, so calling this again does not duplicate
    /// subscriptions; closeAppToolbar removes them.
    /// </summary>
    private void registerEvents()
    {
      this.Deactivated -= AppToolBar_Deactivated;
      this.Deactivated += AppToolBar_Deactivated;

      this.LostFocus -= AppToolBar_LostFocus;
      this.LostFocus += AppToolBar_LostFocus;

      SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
      SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

      this.smartPairingUIMgr.RoomDeviceDisconnected += ShareContentToolbarViewModel_RoomDeviceDisconnected;

      // The play-status handler is only hooked if the room device is connected when the toolbar is
      // built; a toolbar created otherwise never reacts to play-status changes.
      if (this.smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentConnectionStatus == RoomDeviceConnectionStatus.Connected)
      {
        // solve bug PCS-8320, if sharing content, and someone click disconnect, the Myself.Session.IP is null, AppToolbar cannot close, as the d'tor belows
        this.smartPairingUIMgr.SmartPairingManager.PPCIP.PlayContentStatusChanged -= this.PPCIP_PlayContentStatusChanged;
        this.smartPairingUIMgr.SmartPairingManager.PPCIP.PlayContentStatusChanged += this.PPCIP_PlayContentStatusChanged;
      }
    } // End of Method registerEvents

    /// <summary>
    /// Keeps the bar centred at the top after monitors or resolutions change.
    /// </summary>
    private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
    {
      setToolbarLayout();
    }

    private void ShareContentToolbarViewModel_RoomDeviceDisconnected(object sender, EventArgs e)
    {
      // Stops sharing if the connection had been established, or was still connecting while
      // playback had not stopped; the zoom window is hidden first.
      if (smartPairingUIMgr.SmartPairingManager.LastConnectionStatus == RoomDeviceConnectionStatus.Connected ||
        (smartPairingUIMgr.SmartPairingManager.LastConnectionStatus == RoomDeviceConnectionStatus.Connecting && smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentPlayContentStatus != PlayContentStatus.Stopped))
      {
        UIShowZoomWnd(false, 0);
        StopContent();
      }
    } // End of Method ShareContentToolbarViewModel_RoomDeviceDisconnected

    /// <summary>
    /// Last status handled by PPCIP_PlayContentStatusChanged, starting at Stopped.
    /// </summary>
    private RealPresenceContent.Model.SmartPairing.PlayContentStatus _previousContentStatus = RealPresenceContent.Model.SmartPairing.PlayContentStatus.Stopped;
    private void PPCIP_PlayContentStatusChanged(object sender, Model.SmartPairing.PlayContentStatusChangedEventArgs e)
    {
      // The connection library raises this off the UI thread.
      if (!this.Dispatcher.CheckAccess())
      {
        // The body always runs on the UI thread; BeginInvoke re-posts the same call without
        // blocking the raising thread.
        this.Dispatcher.BeginInvoke(new Action(() => PPCIP_PlayContentStatusChanged(sender, e)));
        return;
      }
      // Covered: red background, bar brought back, and the auto-hide timer stopped so the bar and
      // cover hint stay visible; ShowToolBar restarts the timer first, so this Stop must come
      // after it.
      if (e.PlayContentStatus == RealPresenceContent.Model.SmartPairing.PlayContentStatus.ContentCovered)
      {
        ground.Fill = System.Windows.Media.Brushes.Red;
        ShowToolBar();

        m_ContentBarDisplayTimer.Stop();
        coverTipGrid.Visibility = System.Windows.Visibility.Visible;
      }
      else if (e.PlayContentStatus == RealPresenceContent.Model.SmartPairing.PlayContentStatus.Stopped)
      {
        // Stopped: closes the toolbar and hides the zoom window.
        StopContent();
        UIShowZoomWnd(false, 0);

        // The stopped message appears only if the user did not stop sharing, the device is still
        // connected and not about to stop, and a network is available.
        if (!RealPresenceContent.Utilities.ViewUtils.IsLocalContentStoppedByUser
          && RealPresenceContent.Model.SmartPairing.SmartPairingManager.SharedInstance().ConnectionStatus == RoomDeviceConnectionStatus.Connected
          && !smartPairingUIMgr.SmartPairingManager.PPCIP.ConnectionWillStop)
        {
          // R5.7.0.0 - PCS-7734 - Local screen sharing toolbar covers up the content bar
          if (!NetworkInterface.GetIsNetworkAvailable())
          {
            return;
          }

          // Posted rather than shown inline, so the modal message box does not block this handler.
          this.Dispatcher.BeginInvoke(new WorkerDelegate(delegate()
          {
            CustomMessageBox.Show(StringUtils.GetString("PPA_LOCAL_CONTENT_SHARING_IS_STOPPED"), MessageBoxButton.OK);
          }));
        }
      }
      else
      {
        // Any other status restores the green background, hides the cover hint and slides the bar
        // away.
        ground.Fill = myGreenBrush;
        coverTipGrid.Visibility = System.Windows.Visibility.Hidden;

        HideContentBar();
      }

      _previousContentStatus = e.PlayContentStatus;
    } // End of Method PPCIP_PlayContentStatusChanged

    private void doBinding()
    {
      // Every binding in the window resolves against this single view model instance.
      m_viewModel = new ShareContentToolbarViewModel();

      this.DataContext = this.m_viewModel;
    }

    public ShareContentToolbarViewModel ViewModel
    {
      get { return this.m_viewModel; }
    }

    /// <summary>
    /// Marks the stop as user-initiated before stopping, so the Stopped-status check in
    /// PPCIP_PlayContentStatusChanged shows no message.
    /// </summary>
    public void stopContent_Click(object sender, RoutedEventArgs e)
    {
      UIShowZoomWnd(false, 0);

      RealPresenceContent.Utilities.ViewUtils.IsLocalContentStoppedByUser = true;

      StopContent();
    }
    /// <summary>
    /// Asks the device to stop only while content is Playing or ContentCovered; with any other
    /// status it skips that call but still closes the toolbar, hides the whiteboard and resets the
    /// shared indices.
    /// </summary>
    private void StopContent()
    {
      LogManager.Debug("AppToolBar::stopContent Enter");

      if (smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentPlayContentStatus == Model.SmartPairing.PlayContentStatus.Playing
          || smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentPlayContentStatus == Model.SmartPairing.PlayContentStatus.ContentCovered)
      {
        smartPairingUIMgr.SmartPairingManager.PPCIP.StopPlayingContent();
      }

      closeAppToolbar();

      this.ViewModel.IsWhiteBoardVisible = false;

      // Reset the viewUtils
      ViewUtils.ShareAppHwnd = -1;
      // -1 means no shared app or monitor; EnumMonitors and btnZoom_Click fall back to screen 0
      // for a negative index.
      ViewUtils.ShareMonitorIndex = -1;

      // Brings the main window back once sharing has ended.
      ViewUtils.WPFWindow().RestoreWindow();

      LogManager.Debug("AppToolBar::stopContent Exit");
    }

    /// <summary>
    /// This is a workaround to fix an issue where the 
    /// sharing border is hidden when the containing process loses window focus and hence
    /// RestoreWindow() above is called
    /// 
    /// Location of the fix: If ContentBar's been stopped AND border is to be displayed 
    /// also the border timer is not running.
    /// </summary>
    private void startScreenShareBorderTimer()
    {
      // Restarts the share list's border refresh timer only when the whiteboard is hidden, the
      // drawing has borders and the timer exists.
      if (!this.ViewModel.IsWhiteBoardVisible)
      {
        DispatcherTimer screenShareBorderTimer = _localShareList.DrawingObject.refreshTimer;
        // Only restart the timer if the process has a border 
        if (_localShareList.DrawingObject.HasBorders && screenShareBorderTimer != null)
        {
          screenShareBorderTimer.Start();
          LogManager.Info("Mouse leaved AppToolBar, started ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.refreshTimer");
        }
      }
    }

    private void AppToolBar_LostFocus(object sender, RoutedEventArgs e)
    {
      // Reasserts Topmost whenever focus is lost so other windows do not cover the bar.
      Topmost = true;
    }

    private void AppToolBar_Deactivated(object sender, EventArgs e)
    {
      Topmost = true;
    }

    /// <summary>
    /// On the primary screen the work area is used; on any other screen the monitor bounds of the
    /// main window are converted to WPF coordinates. The bar is centred horizontally: a 1920-wide
    /// area at left 0 gives Left = (1920 - 740) / 2 = 590.
    /// </summary>
    private void setToolbarLayout()
    {
      Rect screenRect;
      // fix for PCS-8234
      if (DeviceUtils.GetScreen(ViewUtils.MainWindowHandlePtr).Primary)
      {
        screenRect = SystemParameters.WorkArea;
      }
      else
      {
        System.Drawing.Rectangle monitorBounds = DeviceUtils.GetScreenBounds(ViewUtils.MainWindowHandlePtr);
        screenRect = new Rect(monitorBounds.X, monitorBounds.Y, monitorBounds.Width, monitorBounds.Height);
        ViewUtils.ConvertCoordinates(screenRect, ref screenRect);
      }

      Left = screenRect.Left + (screenRect.Width - 740) / 2;
      Top = _toolBarTopPos = screenRect.Top;
    } // End of Method setToolbarLayout

    internal void closeAppToolbar()
    {
      LogManager.Debug("AppToolBar::closeAppToolbar Enter");

      // Only runs while the main window still references a toolbar; clearing that reference at the
      // end makes later calls skip the close and unhook steps.
      if (ViewUtils.WPFWindow().ToolBar != null)
      {
        this.ViewModel.UnRegisterEvents();
        this.Close();
        smartPairingUIMgr.SmartPairingManager.PPCIP.PlayContentStatusChanged -= this.PPCIP_PlayContentStatusChanged;
        smartPairingUIMgr.RoomDeviceDisconnected -= ShareContentToolbarViewModel_RoomDeviceDisconnected;
        SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        ViewUtils.WPFWindow().ToolBar = null;
      }

      try
      {
        // Drawing is cleared whether or not the block above ran, and failures are ignored.
        _localShareList.ClearDrawing();
      }
      catch
      { }

      LogManager.Debug("AppToolBar::closeAppToolbar Exit");
    } // End of Method closeAppToolbar

    /// <summary>
    /// Slides the bar back only if it was hidden and restarts the timer, so it hides again five
    /// seconds later unless the mouse stays over it.
    /// </summary>
    private void ShowToolBar()
    {
      if (m_isContentBarHide)
      {
        Storyboard showContentBar = this.FindResource("SB_Content_Sharing_Bar_Showing") as Storyboard;
        if (showContentBar != null)
        {
          showContentBar.Begin();
        }
        m_isContentBarHide = false;
        m_ContentBarDisplayTimer.Start();
      }
    }
    private void Handdle_MouseEnter(object sender, MouseEventArgs e)
    {
      ShowToolBar();
    }
    // fix for PCS-13127 - Toolbar not present sometimes when sharing content
    private void showMainWindow_Click(object sender, RoutedEventArgs e)
    {
      // Restores the main window on request from the toolbar.
      ViewUtils.WPFWindow().RestoreWindow();
    }

    private void ResolutionSwitch_Click(object sender, RoutedEventArgs e)
    {
    }

    private void FirstSwitchBtn_Click(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Reads the panel state from the local sharing info, cast to ApplicationInfo or MonitorInfo by
    /// content type. If it is onstage and the panel is restorable, the device is asked to leave
    /// full screen; in every other case, to maximize. Only the current sharing id is sent.
    /// </summary>
    private void MaxRestoreBtn_Click(object sender, RoutedEventArgs e)
    {
      PanelViewState pvState = PanelViewState.allState;
      bool bPanelRestorable = false;

      object sharingInfo = SharingManager.Instance.GetLocalContentSharing();

      string devicesIP = SmartPairingManager.SharedInstance().CurrentConnectItem.IP;
      string devicesPassword = SmartPairingManager.SharedInstance().CurrentConnectItem.PPCIPPassword;
      string currentId = SharingManager.Instance.LocalContentSharingId;
      string[] contentSharingInstanceIds = new string[] { currentId };

      if (smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentContentType == ContentType.CONTENT_TYPE_APPLICATION)
      {
        pvState = ((ApplicationInfo)sharingInfo).State;
      }
      else
      {
        pvState = ((MonitorInfo)sharingInfo).State;
      }

      bPanelRestorable = ModuleContext.Instance.PanelRestorable;

      LogManager.Debug("Toolbar::MaxRestoreBtn_Click: [pvState: {0}] [bPanelRestorable: {1}] [currentId: {2}]",
        pvState, bPanelRestorable, currentId);

      // inc R4.8 SSIT fix, if panelview state is onstage and the panel is restorable, we will restore
      if (pvState == PanelViewState.onstage && bPanelRestorable)
      {
        ModuleContext.Instance.HendrixManager.SetContentLayoutState(devicesIP, contentSharingInstanceIds,
          PanelActions.RESTORE_FROM_FULL_SCREEN, devicesPassword);
      }
      else
      {
        ModuleContext.Instance.HendrixManager.SetContentLayoutState(devicesIP, contentSharingInstanceIds,
          PanelActions.MAXIMIZE_TO_FULL_SCREEN, devicesPassword);
      }
    }

    // inc R4.8 SSIT fix, get max resolution and position for panoview
    public MonitorHelper.PysicalResolution EnumMonitors()
    {
      // Reads the display settings of the shared monitor, or of screen 0 when no monitor index is
      // set, and returns their pixel width and height.
      MonitorHelper.DEVMODE resolution = new MonitorHelper.DEVMODE();

      System.Windows.Forms.Screen screen = null;
      if (ViewUtils.ShareMonitorIndex >= 0)
        screen = DeviceUtils.GetScreens()[ViewUtils.ShareMonitorIndex];
      else
        screen = DeviceUtils.GetScreens()[0];

      MonitorHelper.User_32.EnumDisplaySettings(screen.DeviceName, -2, ref resolution);

      return new MonitorHelper.PysicalResolution() { Width = resolution.dmPelsWidth, Height = resolution.dmPelsHeight };
    }

    /// <summary>
    /// Does nothing when zoom is disabled. Otherwise it registers the zoom callback, opens the
    /// native zoom window on the shared monitor and, if zoom is checked, sends the whole screen at
    /// once: top and left from the screen bounds, size from EnumMonitors, or 0,0,1920,1080 when no
    /// screen is found.
    /// </summary>
    private void btnZoom_Click(object sender, RoutedEventArgs e)
    {
      if (!this.ViewModel.ZoomBtnEnable) return;
      zoomChangedCallBack = new ZoomChangedCallBack(OnZoomChanged);
      UISetZoomCallback(zoomChangedCallBack);
      UIShowZoomWnd(true, ViewUtils.ShareMonitorIndex);

      if (this.ViewModel.ZoomBtnChecked)
      {
        System.Windows.Forms.Screen screen = null;
        if (ViewUtils.ShareMonitorIndex >= 0)
          screen = DeviceUtils.GetScreens()[ViewUtils.ShareMonitorIndex];
        else
          screen = DeviceUtils.GetScreens()[0];

        if (screen != null)
        {
          var pysicalRes = EnumMonitors();
          OnZoomChanged(screen.Bounds.Top, screen.Bounds.Left, pysicalRes.Width, pysicalRes.Height);
        }
        else
          OnZoomChanged(0, 0, 1920, 1080);
      }
    }

    // inc R4.8 SSIT fix update zoom wnd and content, for both native and windowed
    public void OnZoomChanged(int top, int left, int width, int height)
    {
      LogManager.Debug(" ********************** UI::top = {0}, left = {1}, width = {2}, height = {3}", top, left, width, height);
      if (smartPairingUIMgr.SmartPairingManager.ConnectionStatus == RealPresenceContent.Model.SmartPairing.RoomDeviceConnectionStatus.Connected)
      {
        smartPairingUIMgr.SmartPairingManager.PPCIP.ZoomChanged(top, left, width, height);
      }
    }

    /// <summary>
    /// Signature the native zoom library uses to report the zoomed area.
    /// </summary>
    public delegate void ZoomChangedCallBack(int top, int left, int width, int height);

    /// <summary>
    /// Both imports here use the Cdecl calling convention.
    /// </summary>
    [DllImport("MFCZoomControl.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern void ZoomChangeSetCallBack(ZoomChangedCallBack callback);

    [DllImport("MFCZoomControl.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern void ShowZoomWnd(int screenIndex);

    /// <summary>
    /// Declared without a calling convention, so the platform default applies.
    /// </summary>
    [DllImport("MFCZoomControl.dll")]
    private static extern void HideZoomWnd();

    /// <summary>
    /// Shows the native zoom window on the given screen index, or hides it; the index is ignored
    /// when hiding.
    /// </summary>
    public void UIShowZoomWnd(bool show, int screenIndex)
    {
      if (show)
        ShowZoomWnd(screenIndex);
      else
        HideZoomWnd();
    }

    /// <summary>
    /// Hands the delegate to native code; the caller must keep it referenced, as btnZoom_Click does
    /// through its field.
    /// </summary>
    public void UISetZoomCallback(ZoomChangedCallBack callback)
    {
      ZoomChangeSetCallBack(callback);
    }

    /// <summary>
    /// Used to post the stopped-sharing message box to the dispatcher.
    /// </summary>
    private delegate void WorkerDelegate();
  }
}
