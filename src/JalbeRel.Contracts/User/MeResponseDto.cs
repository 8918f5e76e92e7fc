/*
 * Profile of the signed-in account as the API sends it, with snake_case wire names; Name is
 * nullable.
 */
using System.Text.Json.Serialization;

namespace JalbeRel.Contracts.User;

public sealed record MeResponseDto(
    [property: JsonPropertyName("id")] long Id,
    [property: JsonPropertyName("email")] string Email,
    [property: JsonPropertyName("email_verified")] bool EmailVerified,
    [property: JsonPropertyName("name")] string? Name);
