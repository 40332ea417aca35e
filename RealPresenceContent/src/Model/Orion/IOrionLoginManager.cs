namespace RealPresenceContent.Model.Orion
{
    public interface IOrionLoginManager
    {
        void SetBrowserEmulationVersion();
        void PrepareTrustedSite();
        bool CheckUpdate(string currentVersion, out string newerVersion, out string newerPackageUrl);
    }

    /// <summary>
    /// Values of the FEATURE_BROWSER_EMULATION registry entry.
    /// </summary>
    public enum BrowserEmulationVersion
    {
        Default = 0,
        Version11Edge = 11001,
    }

    /// <summary>
    /// The nShowCmd argument of ShellExecute.
    /// </summary>
    public enum ShowCommands : int
    {
        SW_HIDE = 0,
    }
}
