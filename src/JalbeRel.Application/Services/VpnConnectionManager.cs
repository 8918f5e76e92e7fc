/*
 * Turns the VPN runtime's status into a user-facing state and a Russian message, and runs connect
 * and disconnect. Connect first fetches the AmneziaWG profile from the config service. A failed
 * fetch or an incomplete profile returns Failed without calling the runtime. Otherwise the profile
 * goes to the runtime. Both connect and disconnect then read the status again, so callers see what
 * the runtime reports rather than an assumed state.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;

namespace JalbeRel.Application.Services;

public sealed class VpnConnectionManager
{
    private readonly IVpnConfigService _vpnConfigService;
    private readonly IVpnRuntime _vpnRuntime;

    public VpnConnectionManager(IVpnConfigService vpnConfigService, IVpnRuntime vpnRuntime)
    {
        _vpnConfigService = vpnConfigService;
        _vpnRuntime = vpnRuntime;
    }

    /// <summary>
    /// Any status not matched below falls to Disconnected. Failed uses the runtime's last error
    /// text and falls back to a generic message only when that text is null.
    /// </summary>
    public async Task<(VpnConnectionState State, string? Message)> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        var status = await _vpnRuntime.GetStatusAsync(cancellationToken);
        return status switch
        {
            VpnRuntimeStatus.Connected => (
                VpnConnectionState.Connected,
                "Туннель AmneziaWG активен. Если сайты не открываются — проверьте подписку, firewall и что на сервере поднят тот же ключ AmneziaWG."),
            VpnRuntimeStatus.Connecting => (VpnConnectionState.Connecting, "Подключение…"),
            VpnRuntimeStatus.Failed => (VpnConnectionState.Failed, _vpnRuntime.LastErrorMessage ?? "Ошибка VPN."),
            _ => (VpnConnectionState.Disconnected, "VPN отключен."),
        };
    }

    public async Task<(VpnConnectionState State, string? Message)> ConnectAsync(CancellationToken cancellationToken = default)
    {
        var fetch = await _vpnConfigService.GetAmneziaWgProfileAsync(cancellationToken);
        if (!fetch.Success)
        {
            return (VpnConnectionState.Failed, FormatConfigFetchMessage(fetch));
        }

        // The null-forgiving operator relies on a successful fetch carrying a profile. The
        // validator would still reject a null profile.
        var profile = fetch.Profile!;
        if (!VpnProfileValidator.IsValid(profile))
        {
            return (VpnConnectionState.Failed, "Профиль AmneziaWG неполный или некорректный.");
        }

        await _vpnRuntime.ConnectAsync(profile, cancellationToken);
        // The result comes from a fresh status read, not from the connect call. A runtime that
        // ends in Failed therefore reports its own error message.
        return await GetStatusAsync(cancellationToken);
    }

    public async Task<(VpnConnectionState State, string? Message)> DisconnectAsync(CancellationToken cancellationToken = default)
    {
        await _vpnRuntime.DisconnectAsync(cancellationToken);
        return await GetStatusAsync(cancellationToken);
    }

    /// <summary>
    /// Known server error codes get fixed messages. Other codes show the server's text with the
    /// code appended. For example, code E1 with message "Timeout" gives "Timeout (E1)", and code E1
    /// with a blank message gives "Ошибка: E1".
    /// </summary>
    private static string FormatConfigFetchMessage(VpnProfileFetchResult fetch)
    {
        // With no error code, the raw error message is returned unchanged.
        if (string.IsNullOrWhiteSpace(fetch.ErrorCode))
        {
            return fetch.ErrorMessage;
        }

        return fetch.ErrorCode switch
        {
            "SUBSCRIPTION_INACTIVE" => "Подписка неактивна. Оформите подписку и повторите попытку.",
            "DEVICE_NOT_FOUND" => "Устройство не найдено. Перезайдите в приложение.",
            "UNSUPPORTED_TRANSPORT" => "Этот тип VPN на сервере не поддерживается.",
            _ when !string.IsNullOrWhiteSpace(fetch.ErrorMessage) => $"{fetch.ErrorMessage} ({fetch.ErrorCode})",
            _ => $"Ошибка: {fetch.ErrorCode}",
        };
    }
}
