/*
 * Gets this device's AmneziaWG profile from the API and checks it before building the
 * application's profile model. The device id comes from the identity service, which creates one on
 * first use, and is sent with the fixed transport name. Each rejection returns a failure result
 * with a message instead of throwing, and a response that passes every check is copied field by
 * field into the profile.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;
using JalbeRel.Infrastructure.Api;
using JalbeRel.Contracts.Vpn;

namespace JalbeRel.Infrastructure.Vpn;

public sealed class VpnConfigService : IVpnConfigService
{
    private readonly ApiClient apiClient;
    private readonly IDeviceIdentityService deviceIdentityService;

    public VpnConfigService(ApiClient apiClient, IDeviceIdentityService deviceIdentityService)
    {
        this.apiClient = apiClient;
        this.deviceIdentityService = deviceIdentityService;
    }

    public async Task<VpnProfileFetchResult> GetAmneziaWgProfileAsync(CancellationToken cancellationToken = default)
    {
        var deviceId = await this.deviceIdentityService.GetOrCreateDeviceIdAsync(cancellationToken);
        // The third tuple element is not needed here and is discarded.
        var (response, error, _) = await this.apiClient.GetVpnConfigWithErrorAsync(
            deviceId,
            "amneziawg",
            cancellationToken);
        if (response is null)
        {
            // A null response is a failure: the server's own message is used when present,
            // otherwise a fixed fallback, and the error code is passed through even when null.
            var message = string.IsNullOrWhiteSpace(error?.Message)
                ? "Не удалось получить конфигурацию VPN."
                : error!.Message;
            return VpnProfileFetchResult.Fail(error?.Code, message);
        }

        // Both the profile's transport and the config format must name AmneziaWG, compared
        // case-insensitively.
        if (!string.Equals(response.Profile.Transport, "amneziawg", StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(response.Config.Format, "amneziawg", StringComparison.OrdinalIgnoreCase))
        {
            return VpnProfileFetchResult.Fail(null, "Сервер вернул конфигурацию не для AmneziaWG.");
        }

        // Only the private key, the endpoint and the server public key are required; the other
        // fields may be absent.
        if (string.IsNullOrWhiteSpace(response.Config.PrivateKey) ||
            string.IsNullOrWhiteSpace(response.Config.Endpoint) ||
            string.IsNullOrWhiteSpace(response.Config.ServerPublicKey))
        {
            return VpnProfileFetchResult.Fail(null, "В ответе API не хватает полей AmneziaWG (ключи или endpoint).");
        }

        // The private key and server public key are known to be non-blank here because of the
        // check above.
        var profile = new AmneziaWgProfile(
            Label: response.Profile.Label,
            Endpoint: response.Config.Endpoint,
            Address: response.Config.Address,
            Dns: response.Config.Dns,
            AllowedIps: response.Config.AllowedIps,
            PrivateKey: response.Config.PrivateKey!,
            PublicKey: response.Config.PublicKey!,
            PresharedKey: response.Config.PresharedKey,
            ServerPublicKey: response.Config.ServerPublicKey!,
            PersistentKeepalive: response.Config.PersistentKeepalive,
            Jc: response.Config.Jc,
            Jmin: response.Config.Jmin,
            Jmax: response.Config.Jmax,
            S1: response.Config.S1,
            S2: response.Config.S2,
            S3: response.Config.S3,
            S4: response.Config.S4,
            H1: response.Config.H1,
            H2: response.Config.H2,
            H3: response.Config.H3,
            H4: response.Config.H4);

        return VpnProfileFetchResult.Ok(profile);
    }
}
