/*
 * Contract for account authentication: registration and login by email and password each return an
 * AuthResult. Refresh and logout take no credentials, so they act on state the implementation
 * keeps.
 */
using JalbeRel.Application.Models;

namespace JalbeRel.Application.Abstractions;

public interface IAuthService
{
    Task<AuthResult> RegisterAsync(string email, string password, CancellationToken cancellationToken = default);
    Task<AuthResult> LoginAsync(string email, string password, CancellationToken cancellationToken = default);
    /// <summary>
    /// Reports only success or failure as a bool, not an AuthResult.
    /// </summary>
    Task<bool> TryRefreshAsync(CancellationToken cancellationToken = default);
    Task LogoutAsync(CancellationToken cancellationToken = default);
}
