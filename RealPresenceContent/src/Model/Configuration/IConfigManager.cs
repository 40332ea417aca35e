/*
 * Declares settings that are stored and read as strings, keyed by ConfigType.
 */
namespace RealPresenceContent.Model.Configuration
{
    public enum ConfigType
    {
        /// <summary>
        /// UNKNOWN is 0 and is the default ConfigType. Later members take 1 onward in order, so
        /// inserting a member shifts the numbers of all members after it.
        /// </summary>
        UNKNOWN = 0,
        LAUNCH_MODE,
        CLOUD_SIGNIN_REMEMBER_EMAIL,
        CLOUD_SIGNIN_REMEMBERED_EMAILADDRESS,
        CLOUD_AUTO_DISCONNECT_WHEN_STOPCONTENT,
        PPA_SETTING_DOWNLOAD_LOCATION,
        PPA_SHOW_FIRSTUSING_TIP_DEVICELIST,
        PPA_SHOW_FIRSTUSING_TIP_MANUALINPUT,
        PPA_SHOW_FIRSTUSING_TIP_PPCIP,
        PPA_SHOW_FIRSTUSING_TIP_SECURITYCODE,
        PPA_SETTING_TURNON_LAYOUTCONTROL,
    }

    public interface IConfigManager
    {
        string GetConfig(ConfigType configType);
        void SetConfig(ConfigType configType, string value);
    }
}
