/*
 * Contract for the stored session: read it as a snapshot, save an access and refresh token pair,
 * or clear it.
 */
using JalbeRel.Application.Models;

namespace JalbeRel.Application.Abstractions;

public interface ISessionManager
{
    Task<SessionSnapshot> GetSessionAsync(CancellationToken cancellationToken = default);
    Task SaveTokensAsync(string accessToken, string refreshToken, CancellationToken cancellationToken = default);
    Task ClearSessionAsync(CancellationToken cancellationToken = default);
}
