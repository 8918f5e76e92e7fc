/*
 * Contract for listing devices, registering the current one by its UUID string, and removing one
 * by a numeric ID.
 */
using JalbeRel.Application.Models;

namespace JalbeRel.Application.Abstractions;

public interface IDeviceService
{
    Task<IReadOnlyList<DeviceSummary>> GetDevicesAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Registration and removal report their outcome only as a bool.
    /// </summary>
    Task<bool> RegisterCurrentDeviceAsync(string deviceUuid, CancellationToken cancellationToken = default);
    Task<bool> RemoveDeviceAsync(long deviceId, CancellationToken cancellationToken = default);
}
