/*
 * Checks that IEHelper writes Internet Explorer zone entries under the current user's ZoneMap key.
 * Addresses go into numbered Ranges\RangeN keys and host names into Domains keys, where the value
 * "*" holds the zone: 2 for trusted sites, 1 for local intranet. Value reads a single registry
 * value, and ZoneOfRangeHolding scans the Range keys for one address.
 */
using Microsoft.Win32;
using RealPresenceContent.Model.Orion;
using Xunit;

namespace RealPresenceContent.Tests
{
    /// <summary>
    /// Zone entries written into the current user's registry (Mono's emulated registry here).
    /// </summary>
    public class IEHelperTests
    {
        private const string ZoneMap = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\";

        /// <summary>
        /// Returns null both when the key is missing and when the value is absent, so callers
        /// cannot tell the two cases apart.
        /// </summary>
        private static object Value(string key, string name)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(ZoneMap + key))
            {
                return k == null ? null : k.GetValue(name);
            }
        }

        [Fact]
        public void AddressesAndHostNamesGetTheirZones()
        {
            IEHelper.AddTrustedSite("127.0.7.7");
            Assert.Equal(2, ZoneOfRangeHolding("127.0.7.7"));
            // Adding the same address to the intranet must move it to zone 1, not open a second
            // Range slot, which ZoneOfRangeHolding would reject.
            IEHelper.AddLocalIntranet("127.0.7.7");
            Assert.Equal(1, ZoneOfRangeHolding("127.0.7.7"));

            IEHelper.AddTrustedSite("https://example.test");
            Assert.Equal(2, Value(@"Domains\example.test", "*"));
            // Labels beyond the last two become a subkey, so rooms.example.test lands under
            // example.test\rooms.
            IEHelper.AddTrustedSite("https://rooms.example.test");
            Assert.Equal(2, Value(@"Domains\example.test\rooms", "*"));
            IEHelper.AddLocalIntranet("https://intra.corp.test");
            Assert.Equal(1, Value(@"Domains\corp.test", "*"));
        }

        /// <summary>
        /// Checks that the address is in exactly one Range slot and gives that slot's zone.
        /// </summary>
        private static object ZoneOfRangeHolding(string address)
        {
            string slot = null;
            // The scan stops at the first RangeN without a :Range value, so slots must be numbered
            // from 1 without gaps.
            for (int index = 1; Value(@"Ranges\Range" + index, ":Range") != null; index++)
            {
                if ((string)Value(@"Ranges\Range" + index, ":Range") == address)
                {
                    Assert.Null(slot);
                    slot = @"Ranges\Range" + index;
                }
            }
            Assert.NotNull(slot);
            return Value(slot, "*");
        }
    }
}
