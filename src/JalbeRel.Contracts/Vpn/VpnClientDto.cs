/*
 * Immutable record holding a client's uuid, transport and protocol strings, each bound to a
 * lowercase JSON key.
 */
using System.Text.Json.Serialization;

namespace JalbeRel.Contracts.Vpn;

public sealed record VpnClientDto(
    [property: JsonPropertyName("uuid")] string Uuid,
    [property: JsonPropertyName("transport")] string Transport,
    [property: JsonPropertyName("protocol")] string Protocol
);
