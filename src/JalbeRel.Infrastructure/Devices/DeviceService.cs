/*
 * Adapts the API client's device calls for the application layer: it lists devices as summaries,
 * registers the current device with fixed name, platform and version values, and forwards removal
 * by numeric id.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;
using JalbeRel.Infrastructure.Api;
using JalbeRel.Contracts.Devices;

namespace JalbeRel.Infrastructure.Devices;

public sealed class DeviceService : IDeviceService
{
    private readonly ApiClient apiClient;

    public DeviceService(ApiClient apiClient)
    {
        this.apiClient = apiClient;
    }

    public async Task<IReadOnlyList<DeviceSummary>> GetDevicesAsync(CancellationToken cancellationToken = default)
    {
        var response = await this.apiClient.GetDevicesAsync(cancellationToken);
        // Each returned device goes through Map; an empty list yields an empty array.
        return response.Devices.Select(Map).ToArray();
    }

    public async Task<bool> RegisterCurrentDeviceAsync(string deviceUuid, CancellationToken cancellationToken = default)
    {
        // Only the id comes from the caller; the name, platform and app version are constants sent
        // with every registration.
        return await this.apiClient.RegisterDeviceAsync(
            new RegisterDeviceRequestDto(
                DeviceUuid: deviceUuid,
                DeviceName: "Zalvorio Windows",
                Platform: "windows",
                AppVersion: "0.1.0"),
            cancellationToken);
    }

    public Task<bool> RemoveDeviceAsync(long deviceId, CancellationToken cancellationToken = default)
        => this.apiClient.RemoveDeviceAsync(deviceId, cancellationToken);

    private static DeviceSummary Map(DeviceDto dto)
    {
        // A missing or unparseable last-seen text makes TryParse fail, so LastSeenAt becomes null
        // instead of throwing.
        return new DeviceSummary(
            Id: dto.Id,
            DeviceUuid: dto.DeviceUuid,
            DeviceName: dto.DeviceName,
            Platform: dto.Platform,
            AppVersion: dto.AppVersion,
            LastSeenAt: DateTimeOffset.TryParse(dto.LastSeenAt, out var lastSeen) ? lastSeen : null,
            IsActive: dto.IsActive);
    }
}
