/*
 * Body of a token refresh request: the refresh token under "refresh_token".
 */
using System.Text.Json.Serialization;

namespace JalbeRel.Contracts.Auth;

public sealed record RefreshRequestDto(
    [property: JsonPropertyName("refresh_token")] string RefreshToken);
