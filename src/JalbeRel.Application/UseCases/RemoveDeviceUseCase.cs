/*
 * Asks the device service to remove a device by its numeric id and returns that service's bool
 * result unchanged.
 */
using JalbeRel.Application.Abstractions;

namespace JalbeRel.Application.UseCases;

public sealed class RemoveDeviceUseCase
{
    private readonly IDeviceService _deviceService;

    public RemoveDeviceUseCase(IDeviceService deviceService)
    {
        _deviceService = deviceService;
    }

    public Task<bool> ExecuteAsync(long deviceId, CancellationToken cancellationToken = default)
    {
        return _deviceService.RemoveDeviceAsync(deviceId, cancellationToken);
    }
}
