/*
 * Immutable record of subscription type, status, optional start and end times, and a VPN access
 * flag.
 */
namespace JalbeRel.Application.Models;

public sealed record SubscriptionSummary(
    string? Type,
    string? Status,
    DateTimeOffset? StartsAt,
    DateTimeOffset? EndsAt,
    bool VpnAccess);
