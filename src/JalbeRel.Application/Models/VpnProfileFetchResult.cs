/*
 * Result of fetching a VPN profile, normally built through the Ok or Fail factories below.
 */
namespace JalbeRel.Application.Models;

public sealed record VpnProfileFetchResult(
    bool Success,
    AmneziaWgProfile? Profile,
    string? ErrorCode,
    string? ErrorMessage)
{
    /// <summary>
    /// On success ErrorMessage is an empty string rather than null, while ErrorCode stays null.
    /// </summary>
    public static VpnProfileFetchResult Ok(AmneziaWgProfile profile)
        => new(true, profile, null, string.Empty);

    /// <summary>
    /// A failure carries no profile, so check Success before reading Profile.
    /// </summary>
    public static VpnProfileFetchResult Fail(string code, string message)
        => new(false, null, code, message);
}
