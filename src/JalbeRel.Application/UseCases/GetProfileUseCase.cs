/*
 * Thin pass-through that returns the current user's summary straight from the user service, adding
 * no checks or caching at this layer.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;

namespace JalbeRel.Application.UseCases;

public sealed class GetProfileUseCase
{
    private readonly IUserService _userService;

    public GetProfileUseCase(IUserService userService)
    {
        _userService = userService;
    }

    public Task<UserSummary> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        return _userService.GetCurrentUserAsync(cancellationToken);
    }
}
