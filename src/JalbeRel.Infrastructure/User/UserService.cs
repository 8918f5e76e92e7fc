/*
 * Fetches the signed-in user's profile from the API and maps it to a summary, or returns null when
 * the client returns no user.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;
using JalbeRel.Infrastructure.Api;

namespace JalbeRel.Infrastructure.User;

public sealed class UserService : IUserService
{
    private readonly ApiClient apiClient;

    public UserService(ApiClient apiClient)
    {
        this.apiClient = apiClient;
    }

    public async Task<UserSummary?> GetCurrentUserAsync(CancellationToken cancellationToken = default)
    {
        var user = await this.apiClient.GetMeAsync(cancellationToken);
        return user is null ? null : new UserSummary(user.Id, user.Email, user.EmailVerified, user.Name);
    }
}
