/*
 * Stands in for the real runtime, keeping only in-memory status and message, and delays briefly on
 * connect.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;

namespace JalbeRel.Vpn.Runtime;

/// <summary>
/// Never opens a tunnel. A complete profile always ends in Failed with a message saying Stub mode is
/// active.
/// </summary>
public sealed class StubVpnRuntime : IVpnRuntime
{
    private VpnRuntimeStatus _status;
    private AmneziaWgProfile? _lastProfile;

    public string? LastErrorMessage { get; private set; }

    /// <summary>
    /// Returns the last status set by Connect or Disconnect; nothing outside those two methods
    /// changes it.
    /// </summary>
    public Task<VpnRuntimeStatus> GetStatusAsync(CancellationToken cancellationToken = default)
        => Task.FromResult(_status);

    public async Task<bool> ConnectAsync(AmneziaWgProfile profile, CancellationToken cancellationToken = default)
    {
        // An incomplete profile fails at once, with no delay, and keeps the status at Failed.
        if (string.IsNullOrWhiteSpace(profile.Endpoint) ||
            string.IsNullOrWhiteSpace(profile.PrivateKey) ||
            string.IsNullOrWhiteSpace(profile.ServerPublicKey))
        {
            _status = VpnRuntimeStatus.Failed;
            LastErrorMessage = "AmneziaWG profile is incomplete.";
            return false;
        }

        _lastProfile = profile;
        // If the token cancels during the delay below, the exception leaves the status at
        // Connecting, and the Stub message is not set.
        _status = VpnRuntimeStatus.Connecting;
        // Имитация рукопожатия; реальный туннель в Bundled-режиме запускает amneziawg.exe.
        await Task.Delay(150, cancellationToken);
        LastErrorMessage = "Конфиг с backend получен, но режим Stub: bundled AmneziaWG на Windows не используется. Укажите vpn.mode = Bundled и добавьте amneziawg.exe с wintun.dll.";
        _status = VpnRuntimeStatus.Failed;
        return false;
    }

    /// <summary>
    /// Resets the status, message and profile together, whatever state came before.
    /// </summary>
    public Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        _lastProfile = null;
        LastErrorMessage = null;
        _status = VpnRuntimeStatus.Disconnected;
        return Task.CompletedTask;
    }
}
