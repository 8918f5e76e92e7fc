/*
 * Checks that a profile has what a connection needs: a non-blank endpoint, private key and server
 * public key, and at least one address and allowed IP. A null profile is invalid.
 */
namespace JalbeRel.Application.Services;

using JalbeRel.Application.Models;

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
