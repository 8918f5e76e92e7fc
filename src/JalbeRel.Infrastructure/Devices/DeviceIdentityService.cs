/*
 * Hands out one stable device identifier, creating it on first use and keeping it in the local
 * settings store under a fixed key.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Infrastructure.Storage;

namespace JalbeRel.Infrastructure.Devices;

public sealed class DeviceIdentityService : IDeviceIdentityService
{
    private const string DeviceUuidKey = "device_uuid";
    private readonly LocalSettingsStore settingsStore;
    private readonly SemaphoreSlim _lock;

    public DeviceIdentityService(LocalSettingsStore settingsStore)
    {
        this.settingsStore = settingsStore;
        this._lock = new SemaphoreSlim(1, 1);
    }

    public async Task<string> GetOrCreateDeviceIdAsync(CancellationToken cancellationToken = default)
    {
        // The semaphore makes the check and the create one step, so two concurrent first calls
        // cannot each generate and save a different id.
        await this._lock.WaitAsync(cancellationToken);
        try
        {
            var existing = await this.settingsStore.GetStringAsync(DeviceUuidKey, cancellationToken);
            // A stored value that is empty or whitespace counts as missing and gets replaced.
            if (!string.IsNullOrWhiteSpace(existing))
            {
                return existing;
            }

            // Format "D" gives the 36-character hyphenated form.
            var created = Guid.NewGuid().ToString("D");
            await this.settingsStore.SetStringAsync(DeviceUuidKey, created, cancellationToken);
            return created;
        }
        finally
        {
            this._lock.Release();
        }
    }
}
