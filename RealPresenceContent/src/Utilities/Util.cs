/*
 * Checks whether a text is a dotted IPv4 address and whether a host answers a single ping.
 */
using System;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace RealPresenceContent.Utilities
{
    public static class Util
    {
        /// <summary>
        /// Four dotted numbers from 0 to 255, nothing else.
        /// </summary>
        public static bool IsValidIpv4Address(string address)
        {
            if (string.IsNullOrEmpty(address) || !Regex.IsMatch(address, @"^\d{1,3}(\.\d{1,3}){3}$"))
            {
                return false;
            }
            foreach (string part in address.Split('.'))
            {
                if (int.Parse(part) > 255)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// One ping with a short timeout.
        /// </summary>
        public static bool IsTargetAlive(string address)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    // Waits at most 1000 ms; any status but Success, such as TimedOut, counts as
                    // not alive, and an exception from Send is logged and also gives false.
                    return ping.Send(address, 1000).Status == IPStatus.Success;
                }
            }
            catch (Exception exception)
            {
                LogManager.Exception(exception);
                return false;
            }
        }
    }
}
