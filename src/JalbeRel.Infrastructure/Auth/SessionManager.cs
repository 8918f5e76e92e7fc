/*
 * Implements ISessionManager as a pass-through to TokenStore: reading, saving and clearing the
 * access and refresh tokens each forward directly, with no caching or validation added here.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;
using JalbeRel.Infrastructure.Storage;

namespace JalbeRel.Infrastructure.Auth;

public sealed class SessionManager : ISessionManager
{
    private readonly TokenStore _tokenStore;

    public SessionManager(TokenStore tokenStore)
    {
        _tokenStore = tokenStore;
    }

    /// <summary>
    /// The snapshot's tokens may be blank; AuthService checks them before use.
    /// </summary>
    public Task<SessionSnapshot> GetSessionAsync(CancellationToken cancellationToken = default) => _tokenStore.GetAsync(cancellationToken);

    public Task SaveTokensAsync(string accessToken, string refreshToken, CancellationToken cancellationToken = default) => _tokenStore.SaveAsync(accessToken, refreshToken, cancellationToken);

    public Task ClearSessionAsync(CancellationToken cancellationToken = default) => _tokenStore.ClearAsync(cancellationToken);
}
