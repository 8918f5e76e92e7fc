/*
 * Decides at startup whether a saved session can be resumed, by checking for stored tokens and
 * then attempting a refresh.
 */
using JalbeRel.Application.Abstractions;

namespace JalbeRel.Application.UseCases;

public sealed class RestoreSessionUseCase
{
    private readonly ISessionManager _sessionManager;
    private readonly IAuthService _authService;

    public RestoreSessionUseCase(ISessionManager sessionManager, IAuthService authService)
    {
        _sessionManager = sessionManager;
        _authService = authService;
    }

    public async Task<bool> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        var session = await _sessionManager.GetSessionAsync(cancellationToken);
        // Without tokens, no refresh request is made and the result is false. Otherwise success
        // depends entirely on the refresh attempt.
        if (!session.HasTokens)
        {
            return false;
        }

        return await _authService.TryRefreshAsync(cancellationToken);
    }
}
