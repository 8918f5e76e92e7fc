/*
 * Registers the current device with the device service, using the id supplied by the device
 * identity service.
 */
using JalbeRel.Application.Abstractions;

namespace JalbeRel.Application.UseCases;

public sealed class RegisterCurrentDeviceUseCase
{
    private readonly IDeviceService _deviceService;
    private readonly IDeviceIdentityService _deviceIdentityService;

    public RegisterCurrentDeviceUseCase(
        IDeviceService deviceService,
        IDeviceIdentityService deviceIdentityService)
    {
        _deviceService = deviceService;
        _deviceIdentityService = deviceIdentityService;
    }

    public async Task<bool> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        // The id must be obtained before registering. The bool from registration is returned as
        // is, and ActivateTrialUseCase reads false as the device limit being reached.
        var deviceId = await _deviceIdentityService.GetOrCreateDeviceIdAsync(cancellationToken);
        return await _deviceService.RegisterCurrentDeviceAsync(deviceId, cancellationToken);
    }
}
