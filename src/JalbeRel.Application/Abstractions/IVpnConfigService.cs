/*
 * Contract that fetches an AmneziaWG profile, wrapping success or failure in a
 * VpnProfileFetchResult.
 */
using JalbeRel.Application.Models;

namespace JalbeRel.Application.Abstractions;

public interface IVpnConfigService
{
    Task<VpnProfileFetchResult> GetAmneziaWgProfileAsync(CancellationToken cancellationToken = default);
}
