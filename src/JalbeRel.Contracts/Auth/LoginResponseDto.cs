using System.Text.Json.Serialization;
using JalbeRel.Contracts.User;

namespace JalbeRel.Contracts.Auth;

/// <summary>
/// Sign-in and sign-up both answer with this token pair; User may be missing, which callers treat
/// as an unverified email.
/// </summary>
public sealed record LoginResponseDto(
    [property: JsonPropertyName("access_token")] string AccessToken,
    [property: JsonPropertyName("refresh_token")] string RefreshToken,
    [property: JsonPropertyName("user")] MeResponseDto? User);
