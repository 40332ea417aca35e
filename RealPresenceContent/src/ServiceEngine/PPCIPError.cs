using System;

namespace RealPresenceContent.ServiceEngine
{
    /// <summary>
    /// The outcome of a pairing attempt.
    /// </summary>
    public enum PPCIPError
    {
        PPCIP_ERROR_NONE = 0,
        PPCIP_ERROR_UNKNOWN,
        PPCIP_ERROR_CONNECTION_FAILED,
        PPCIP_ERROR_FAREND_BUSY,
        PPCIP_ERROR_INCORRECT_VERSION,
        PPCIP_ERROR_INVALID_PASSWORD,
    }

    public class PPCIPErrorEventArgs : EventArgs
    {
        public PPCIPErrorEventArgs(PPCIPError result)
        {
            Result = result;
        }

        public PPCIPError Result { get; private set; }
    }

    /// <summary>
    /// Where pairing through the cloud stands.
    /// </summary>
    public enum CLOUD_PAIR_STATUS
    {
        UNPAIRED,
        PAIRING,
        PAIRED,
        SHARING,
        CLOUD_PAIR_STATUS_UNKNOWN,
    }
}
