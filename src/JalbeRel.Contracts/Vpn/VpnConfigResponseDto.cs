/*
 * Immutable top-level response that nests the profile, server, client and config records, with
 * expires_at kept as a raw, unparsed string.
 */
using System.Text.Json.Serialization;

namespace JalbeRel.Contracts.Vpn;

public sealed record VpnConfigResponseDto(
    [property: JsonPropertyName("profile")] VpnProfileDto Profile,
    [property: JsonPropertyName("server")] VpnServerDto Server,
    [property: JsonPropertyName("client")] VpnClientDto Client,
    [property: JsonPropertyName("config")] VpnConfigInnerDto Config,
    [property: JsonPropertyName("expires_at")] string ExpiresAt
);
