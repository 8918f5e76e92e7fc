/*
 * Checks that a profile can be used: null fails, and beyond the three non-blank strings the
 * adapter's connect check covers, it also needs at least one Address and one AllowedIps entry.
 */
using JalbeRel.Application.Models;

namespace JalbeRel.Vpn.Runtime;

public static class VpnProfileValidator
{
    public static bool IsValid(AmneziaWgProfile? profile)
    {
        if (profile is null)
        {
            return false;
        }

        return !string.IsNullOrWhiteSpace(profile.Endpoint)
               && !string.IsNullOrWhiteSpace(profile.PrivateKey)
               && !string.IsNullOrWhiteSpace(profile.ServerPublicKey)
               && profile.Address.Count > 0
               && profile.AllowedIps.Count > 0;
    }
}
