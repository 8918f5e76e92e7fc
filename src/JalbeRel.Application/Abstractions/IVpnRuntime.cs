/*
 * Contract for the VPN runtime: query its status, connect with an AmneziaWG profile, or
 * disconnect. A failed connect returns false.
 */
using JalbeRel.Application.Models;

namespace JalbeRel.Application.Abstractions;

public interface IVpnRuntime
{
    /// <summary>
    /// Error text exposed for reading after an operation fails.
    /// </summary>
    string LastErrorMessage { get; }

    Task<VpnRuntimeStatus> GetStatusAsync(CancellationToken cancellationToken = default);

    Task<bool> ConnectAsync(
        AmneziaWgProfile profile,
        CancellationToken cancellationToken = default);

    Task DisconnectAsync(CancellationToken cancellationToken = default);
}
