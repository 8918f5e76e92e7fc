using System.Text.Json.Serialization;

namespace JalbeRel.Contracts.Auth;

/// <summary>
/// Same wire names as LoginRequestDto; sign-up sends no other field.
/// </summary>
public sealed record RegisterRequestDto(
    [property: JsonPropertyName("email")] string Email,
    [property: JsonPropertyName("password")] string Password);
