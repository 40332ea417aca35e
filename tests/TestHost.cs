using System;
using System.Diagnostics;
using System.Threading;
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

        /// <summary>
        /// Polls the condition until it holds or the seconds have passed; tells which.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, int seconds)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (!condition())
            {
                if (waited.Elapsed > TimeSpan.FromSeconds(seconds))
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
