/*
 * Carries a VPN profile's transport and label, serialized to JSON under the lowercase "transport"
 * and "label" keys.
 */
using System.Text.Json.Serialization;

namespace JalbeRel.Contracts.Vpn;

public sealed record VpnProfileDto(
    [property: JsonPropertyName("transport")] string Transport,
    [property: JsonPropertyName("label")] string Label);
