/*
 * Contract returning the current user's summary, which may be null.
 */
using JalbeRel.Application.Models;

namespace JalbeRel.Application.Abstractions;

public interface IUserService
{
    Task<UserSummary?> GetCurrentUserAsync(CancellationToken cancellationToken = default);
}
