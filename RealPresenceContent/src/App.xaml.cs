using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using RealPresenceContent.Model.Hendrix;
using RealPresenceContent.Model.Legacy;
using RealPresenceContent.Model.Orion;
using RealPresenceContent.Utilities;
using RealPresenceContent.ViewModel;
using RealPresenceContent.ViewModel.PPCIP;

namespace RealPresenceContent
{
    /// <summary>
    /// The program's start. Command line: [room address [password]] pairs with that room at once.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            LogManager.DebugMethodEnter();

            // The managers' timers and the beacon scan run on the thread that creates them.
            IHendrixManager hendrixManager = ModuleContext.Instance.HendrixManager;
            // The usage gathered in earlier runs goes to the usage service.
            Task.Run(() => ModuleContext.Instance.DataCollectionInfoManager.UploadDataCollection());

            try
            {
                IOrionLoginManager orionLoginManager = new OrionLoginManager();
                orionLoginManager.SetBrowserEmulationVersion();
                Task.Run(() => CheckUpdate(orionLoginManager));
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }

            View.MainWindow window = new View.MainWindow();
            MainWindow = window;
            window.Show();

            if (e.Args.Length > 0)
            {
                string address = e.Args[0];
                string password = e.Args.Length > 1 ? e.Args[1] : string.Empty;
                ViewUtils.PairFrom = PairFrom.MANUAL;
                ViewUtils.InitializePpcipView(true, address);
                PPCIPViewModel viewModel = window.ppcipView.ViewModel;
                Task.Run(() =>
                {
                    // The view model's connected handler names the room from SelectedInfo, which
                    // only its own pairing sets; the room's name is found as StartPair finds it,
                    // and the address stands for it when the room gives none.
                    HendrixInfo pano = ModuleContext.Instance.HendrixManager.GetHendrixInfo(address);
                    LegacyRestData legacy = pano == null ? ModuleContext.Instance.LegacyManager.GetLegacySystemInfo(address) : null;
                    string roomName = pano != null ? pano.Name
                        : legacy != null && !string.IsNullOrEmpty(legacy.systemName) ? legacy.systemName
                        : ModuleContext.Instance.GsHdxDeviceManager.GetSystemName(address);
                    viewModel.SelectedInfo = new DeviceInfo(string.IsNullOrEmpty(roomName) ? address : roomName, address, GsHdxDevice.DEVICE_TYPE.LEGACY);
                    viewModel.AutoPairForCommandLine(address, password);
                });
            }
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Tells the user, with the download address, when the service has a newer version.
        /// </summary>
        private void CheckUpdate(IOrionLoginManager orionLoginManager)
        {
            try
            {
                Version current = Assembly.GetExecutingAssembly().GetName().Version;
                string newerVersion;
                string newerPackageUrl;
                Version newer;
                if (orionLoginManager.CheckUpdate(current.ToString(), out newerVersion, out newerPackageUrl)
                    && Version.TryParse(newerVersion, out newer) && newer > current)
                {
                    string message = string.Format(StringUtils.GetString("PPA_NEWER_VERSION_AVAILABLE"), newerVersion, newerPackageUrl);
                    Dispatcher.BeginInvoke(new Action(() => CustomMessageBox.Show(message, MessageBoxButton.OK)));
                }
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
            }
        }
    }
}
