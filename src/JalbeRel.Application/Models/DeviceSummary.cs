/*
 * Immutable record describing one device: identifiers, platform, optional name and app version,
 * last-seen time, active flag.
 */
namespace JalbeRel.Application.Models;

public sealed record DeviceSummary(
    long Id,
    string DeviceUuid,
    string? DeviceName,
    string Platform,
    string? AppVersion,
    DateTimeOffset? LastSeenAt,
    bool IsActive);
