/*
 * Ends the user's session by first disconnecting the VPN runtime and then logging out through the
 * auth service.
 */
using JalbeRel.Application.Abstractions;

namespace JalbeRel.Application.UseCases;

public sealed class LogoutUseCase
{
    private readonly IAuthService _authService;
    private readonly IVpnRuntime _vpnRuntime;

    public LogoutUseCase(IAuthService authService, IVpnRuntime vpnRuntime)
    {
        _authService = authService;
        _vpnRuntime = vpnRuntime;
    }

    public async Task ExecuteAsync(CancellationToken cancellationToken = default)
    {
        // The tunnel is torn down before logout. If the disconnect throws, the logout call is
        // never reached.
        await _vpnRuntime.DisconnectAsync(cancellationToken);
        await _authService.LogoutAsync(cancellationToken);
    }
}
