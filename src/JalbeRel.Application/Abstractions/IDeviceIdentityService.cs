/*
 * Contract that returns a device ID, creating one when none exists yet.
 */
namespace JalbeRel.Application.Abstractions;

public interface IDeviceIdentityService
{
    Task<string> GetOrCreateDeviceIdAsync(CancellationToken cancellationToken = default);
}
