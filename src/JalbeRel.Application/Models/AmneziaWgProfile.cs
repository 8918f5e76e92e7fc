/*
 * Immutable record that holds one AmneziaWG tunnel profile. VpnProfileValidator requires the
 * endpoint, the private key, the server key and non-empty Address and AllowedIps; the nullable
 * members may be absent.
 */
namespace JalbeRel.Application.Models;

public sealed record AmneziaWgProfile(
    string? Label,
    string Endpoint,
    IReadOnlyList<string> Address,
    IReadOnlyList<string> Dns,
    IReadOnlyList<string> AllowedIps,
    string PrivateKey,
    string? PublicKey,
    string? PresharedKey,
    string ServerPublicKey,
    int? PersistentKeepalive,
    int? Jc,
    int? Jmin,
    int? Jmax,
    int? S1,
    int? S2,
    int? S3,
    int? S4,
    string? H1,
    string? H2,
    string? H3,
    string? H4);
