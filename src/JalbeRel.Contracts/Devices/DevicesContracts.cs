/*
 * JSON shapes for device records: a single device, a list of them, a registration request carrying
 * client-supplied identity fields, and its response, which returns the stored device plus a limit
 * flag.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace JalbeRel.Contracts.Devices;

/// <summary>
/// Keys are snake_case, and last_seen_at stays a string rather than a parsed timestamp.
/// </summary>
public sealed record DeviceDto(
    [property: JsonPropertyName("id")] long Id,
    [property: JsonPropertyName("device_uuid")]
    string DeviceUuid,
    [property: JsonPropertyName("device_name")]
    string? DeviceName,
    [property: JsonPropertyName("platform")]
    string? Platform,
    [property: JsonPropertyName("app_version")]
    string? AppVersion,
    [property: JsonPropertyName("last_seen_at")]
    string? LastSeenAt,
    [property: JsonPropertyName("is_active")]
    bool IsActive);

public sealed record DevicesResponseDto(
    [property: JsonPropertyName("devices")]
    IReadOnlyList<DeviceDto> Devices);

/// <summary>
/// Mirrors DeviceDto minus the server-owned id, last_seen_at and is_active.
/// </summary>
public sealed record RegisterDeviceRequestDto(
    [property: JsonPropertyName("device_uuid")]
    string DeviceUuid,
    [property: JsonPropertyName("device_name")]
    string? DeviceName,
    [property: JsonPropertyName("platform")]
    string? Platform,
    [property: JsonPropertyName("app_version")]
    string? AppVersion);

public sealed record RegisterDeviceResponseDto(
    [property: JsonPropertyName("device")] DeviceDto Device,
    [property: JsonPropertyName("limit_reached")]
    bool LimitReached);
