/*
 * Thin pass-through that returns the device list straight from the device service, with no
 * filtering or caching at this layer.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;

namespace JalbeRel.Application.UseCases;

public sealed class GetDevicesUseCase
{
    private readonly IDeviceService _deviceService;

    public GetDevicesUseCase(IDeviceService deviceService)
    {
        _deviceService = deviceService;
    }

    public Task<IReadOnlyList<DeviceSummary>> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        return _deviceService.GetDevicesAsync(cancellationToken);
    }
}
