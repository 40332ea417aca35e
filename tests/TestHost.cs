using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RealPresenceContent.Tests
{
    /// <summary>
    /// The program's ModuleContext, reached only after the host is set up as Windows 10 (Mono's
    /// emulated registry), so that the managers it creates scan beacons as they do there.
    /// </summary>
    public static class TestHost
    {
        static TestHost()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                key.SetValue("CurrentMajorVersionNumber", 10, RegistryValueKind.DWord);
            }
        }

        public static ModuleContext Context
        {
            get { return ModuleContext.Instance; }
        }
    }
}
