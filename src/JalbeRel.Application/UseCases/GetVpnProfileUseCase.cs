/*
 * Returns the raw AmneziaWG profile fetch result. Unlike VpnConnectionManager, it neither
 * validates the profile nor turns error codes into messages.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;

namespace JalbeRel.Application.UseCases;

public sealed class GetVpnProfileUseCase
{
    private readonly IVpnConfigService _vpnConfigService;

    public GetVpnProfileUseCase(IVpnConfigService vpnConfigService)
    {
        _vpnConfigService = vpnConfigService;
    }

    public Task<VpnProfileFetchResult> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        return _vpnConfigService.GetAmneziaWgProfileAsync(cancellationToken);
    }
}
