using System.Text.Json.Serialization;

namespace JalbeRel.Contracts.Subscription;

/// <summary>
/// A new account has no type and no dates. The dates stay strings; callers parse them.
/// </summary>
public sealed record SubscriptionResponseDto(
    [property: JsonPropertyName("type")] string? Type,
    [property: JsonPropertyName("status")] string? Status,
    [property: JsonPropertyName("starts_at")] string? StartsAt,
    [property: JsonPropertyName("ends_at")] string? EndsAt,
    [property: JsonPropertyName("vpn_access")] bool VpnAccess);
