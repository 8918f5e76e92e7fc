/*
 * Holds an access token and refresh token, either of which may be null.
 */
namespace JalbeRel.Application.Models;

public sealed record SessionSnapshot(string? AccessToken, string? RefreshToken)
{
    /// <summary>
    /// True only when both tokens are non-blank; one null or whitespace token makes it false.
    /// </summary>
    public bool HasTokens => !string.IsNullOrWhiteSpace(AccessToken) && !string.IsNullOrWhiteSpace(RefreshToken);
}
