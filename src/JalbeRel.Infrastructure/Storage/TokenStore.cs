/*
 * Keeps the access and refresh tokens as two separate entries in the local settings store, and
 * reads, saves and clears them as a pair.
 */
using JalbeRel.Application.Models;

namespace JalbeRel.Infrastructure.Storage;

public sealed class TokenStore
{
    private const string AccessTokenKey = "access_token";
    private const string RefreshTokenKey = "refresh_token";

    private LocalSettingsStore settingsStore;

    public TokenStore(LocalSettingsStore settingsStore)
    {
        this.settingsStore = settingsStore;
    }

    public async Task<SessionSnapshot> GetAsync(CancellationToken cancellationToken = default)
    {
        // Each read loads the settings file on its own; either token comes back null if it was
        // never saved or has been cleared.
        var accessToken = await this.settingsStore.GetStringAsync(AccessTokenKey, cancellationToken);
        var refreshToken = await this.settingsStore.GetStringAsync(RefreshTokenKey, cancellationToken);
        return new SessionSnapshot(accessToken, refreshToken);
    }

    public async Task SaveAsync(string accessToken, string refreshToken, CancellationToken cancellationToken = default)
    {
        // The two keys go through two separate write cycles, so the file is rewritten twice.
        await this.settingsStore.SetStringAsync(AccessTokenKey, accessToken, cancellationToken);
        await this.settingsStore.SetStringAsync(RefreshTokenKey, refreshToken, cancellationToken);
    }

    public async Task ClearAsync(CancellationToken cancellationToken = default)
    {
        // Each removal rewrites the file only if its key existed.
        await this.settingsStore.RemoveAsync(AccessTokenKey, cancellationToken);
        await this.settingsStore.RemoveAsync(RefreshTokenKey, cancellationToken);
    }
}
