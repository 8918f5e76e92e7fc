/*
 * Immutable record for one configuration payload, with each property mapped to an explicit
 * snake_case JSON key through System.Text.Json. Format, remark and raw_uri are non-nullable
 * strings. The key fields, endpoint, server public key, keepalive and every numeric or h-prefixed
 * field are nullable. The address, dns and allowed_ips lists are declared non-nullable.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace JalbeRel.Contracts.Vpn;

/// <summary>
/// The int? members come back as null when their keys are absent from the JSON, so callers must
/// check HasValue rather than treat a missing value as zero.
/// </summary>
public sealed record VpnConfigInnerDto(
    [property: JsonPropertyName("format")] string Format,
    [property: JsonPropertyName("remark")] string Remark,
    [property: JsonPropertyName("raw_uri")] string RawUri,

    [property: JsonPropertyName("private_key")] string? PrivateKey,
    [property: JsonPropertyName("public_key")] string? PublicKey,
    [property: JsonPropertyName("preshared_key")] string? PresharedKey,
    [property: JsonPropertyName("endpoint")] string? Endpoint,

    [property: JsonPropertyName("address")] IReadOnlyList<string> Address,
    [property: JsonPropertyName("dns")] IReadOnlyList<string> Dns,
    [property: JsonPropertyName("allowed_ips")] IReadOnlyList<string> AllowedIps,
    [property: JsonPropertyName("persistent_keepalive")] int? PersistentKeepalive,
    [property: JsonPropertyName("server_public_key")] string? ServerPublicKey,
    [property: JsonPropertyName("jc")] int? Jc,
    [property: JsonPropertyName("jmin")] int? Jmin,
    [property: JsonPropertyName("jmax")] int? Jmax,
    [property: JsonPropertyName("s1")] int? S1,
    [property: JsonPropertyName("s2")] int? S2,
    [property: JsonPropertyName("s3")] int? S3,
    [property: JsonPropertyName("s4")] int? S4,
    [property: JsonPropertyName("h1")] string? H1,
    [property: JsonPropertyName("h2")] string? H2,
    [property: JsonPropertyName("h3")] string? H3,
    [property: JsonPropertyName("h4")] string? H4
);
