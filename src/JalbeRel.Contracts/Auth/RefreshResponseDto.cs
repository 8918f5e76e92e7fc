using System.Text.Json.Serialization;
using JalbeRel.Contracts.User;

namespace JalbeRel.Contracts.Auth;

/// <summary>
/// The tokens are nullable on purpose: a reply missing either one is told apart from a full pair.
/// </summary>
public sealed record RefreshResponseDto(
    [property: JsonPropertyName("access_token")] string? AccessToken,
    [property: JsonPropertyName("refresh_token")] string? RefreshToken,
    [property: JsonPropertyName("user")] MeResponseDto? User);
