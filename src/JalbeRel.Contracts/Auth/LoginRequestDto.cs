/*
 * Carries login credentials, serialized as JSON with lowercase email and password keys.
 */
using System.Text.Json.Serialization;

namespace JalbeRel.Contracts.Auth;

public sealed record LoginRequestDto(
    [property: JsonPropertyName("email")] string Email,
    [property: JsonPropertyName("password")] string Password);
