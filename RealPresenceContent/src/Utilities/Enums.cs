namespace RealPresenceContent.Utilities
{
    /// <summary>
    /// The views the main window can show.
    /// </summary>
    public enum CentralViewType
    {
        DeviceListView,
        PinCodeView,
        PasswordView,
        SignInModePairedView,
        StandAlonePairedView,
        SignInModePinCodeView,
        SignInModePasswordView,
        PairingView,
        PPCIPView,
    }

    /// <summary>
    /// Where the user started pairing: a detected room, a typed address or the recent list.
    /// </summary>
    public enum PairFrom
    {
        AUTO,
        MANUAL,
        RECENT,
    }
}
