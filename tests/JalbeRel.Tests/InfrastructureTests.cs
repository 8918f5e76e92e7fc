/*
 * Tests the infrastructure layer directly against the shared stub server. It covers ApiTransport's
 * checks on the base URL and certificate, how ApiClient reads refresh and device-limit replies,
 * the error texts from AuthService and VpnConfigService, and the profile file writer. Most tests
 * build a client from server.Options and register a fresh account, so no test depends on another's
 * data. Where a reply must be shaped by hand, Replying builds an ApiClient over FixedReply, which
 * answers every request with one status and body.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using JalbeRel.Application.Models;
using JalbeRel.Contracts.Auth;
using JalbeRel.Contracts.Devices;
using JalbeRel.Contracts.Vpn;
using JalbeRel.Infrastructure.Api;
using JalbeRel.Infrastructure.Auth;
using JalbeRel.Infrastructure.Configuration;
using JalbeRel.Infrastructure.Devices;
using JalbeRel.Infrastructure.Storage;
using JalbeRel.Infrastructure.Vpn;

namespace JalbeRel.Tests;

/// <summary>
/// Shares the single StubServer fixture with JobTests, and xUnit runs the tests of one collection
/// one after another.
/// </summary>
[Collection(StubServerCollection.Name)]
public sealed class InfrastructureTests(StubServer server)
{
    [Fact]
    public void ApiTransport_refuses_a_base_url_that_is_not_https_to_an_ip_under_api_v1()
    {
        // Each URL breaks one rule: the first uses plain http, the second a host name instead of
        // an IP, and the third the path /api/ instead of /api/v1/.
        foreach (var baseUrl in new[] { $"http://127.0.0.1:{server.Port}/api/v1/", $"https://localhost:{server.Port}/api/v1/", $"https://127.0.0.1:{server.Port}/api/" })
        {
            Assert.Throws<InvalidOperationException>(() => ApiTransport.CreateClient(new ApiOptions { BaseUrl = baseUrl }));
        }
    }

    [Fact]
    public async Task ApiTransport_accepts_only_a_trusted_certificate_that_names_the_configured_host()
    {
        // No bearer token is set, so GetMeAsync gives null instead of throwing, and that null
        // shows the TLS handshake with the stub's certificate went through.
        var trusted = new ApiClient(ApiTransport.CreateClient(server.Options));
        Assert.Null(await trusted.GetMeAsync());

        // Options builds a new ApiOptions on each read, so changing this copy leaves
        // server.Options untouched for later tests.
        var options = server.Options;
        options.CertificateDnsName = "other.tunnel-service.example";
        var misnamed = new ApiClient(ApiTransport.CreateClient(options));
        await Assert.ThrowsAsync<HttpRequestException>(() => misnamed.GetMeAsync());
    }

    [Fact]
    public async Task Refresh_gives_null_for_a_refused_token_and_throws_on_other_errors()
    {
        var client = new ApiClient(ApiTransport.CreateClient(server.Options));
        var issued = await client.RegisterAsync(new RegisterRequestDto(StubServer.NewEmail(), StubServer.Password));
        // The first refresh succeeds and rotates the pair on the server, which is why reusing the
        // same token fails on the next line.
        Assert.NotNull(await client.RefreshAsync(new RefreshRequestDto(issued.RefreshToken)));

        Assert.Null(await client.RefreshAsync(new RefreshRequestDto(issued.RefreshToken))); // 422 REFRESH_TOKEN_INVALID
        Assert.Null(await client.RefreshAsync(new RefreshRequestDto("unknown"))); // 401
        // A 422 with any other code is not read as a refused token, so RefreshAsync throws instead
        // of returning null.
        var failing = Replying(HttpStatusCode.UnprocessableEntity, """{"message":"Broken","code":"OTHER"}""");
        await Assert.ThrowsAsync<HttpRequestException>(() => failing.RefreshAsync(new RefreshRequestDto("any")));
    }

    [Fact]
    public async Task Registering_a_device_past_the_limit_gives_false()
    {
        // A new account per test means the device count starts at zero, so the fourth registration
        // is the first past the stub's limit of three.
        var client = await server.SignedInClientAsync();
        for (var device = 0; device < 3; device++)
        {
            Assert.True(await client.RegisterDeviceAsync(new RegisterDeviceRequestDto(Guid.NewGuid().ToString(), "PC", "windows", "0.1.0")));
        }

        Assert.False(await client.RegisterDeviceAsync(new RegisterDeviceRequestDto(Guid.NewGuid().ToString(), "PC", "windows", "0.1.0")));
    }

    [Fact]
    public async Task AuthService_maps_server_errors_to_russian_texts()
    {
        // Built by hand rather than through ServiceRegistration, with an empty session store in a
        // folder of its own.
        var auth = new AuthService(new ApiClient(ApiTransport.CreateClient(server.Options)), StubServer.NewSessionManager());
        var email = StubServer.NewEmail();
        Assert.True((await auth.RegisterAsync(email, StubServer.Password)).Success);

        Assert.Equal("Пользователь с таким email уже существует.", (await auth.RegisterAsync(email, StubServer.Password)).ErrorMessage);
        Assert.StartsWith("Неверный email или пароль.", (await auth.LoginAsync(email, "wrong-password")).ErrorMessage);
    }

    [Fact]
    public async Task Refresh_against_an_unreachable_server_keeps_the_session()
    {
        var sessions = StubServer.NewSessionManager();
        await sessions.SaveTokensAsync("access", "refresh");
        // The port was free when chosen, so the connection is refused. TryRefreshAsync then throws
        // instead of reporting a failed refresh, and the stored tokens stay, so an offline start
        // does not sign the user out.
        var auth = StubServer.UnreachableAuth(sessions);

        await Assert.ThrowsAsync<SessionRestoreUnavailableException>(() => auth.TryRefreshAsync());
        Assert.True((await sessions.GetSessionAsync()).HasTokens);
    }

    [Fact]
    public async Task VpnConfigService_refuses_another_transport_and_missing_keys()
    {
        var client = await server.SignedInClientAsync();
        var deviceUuid = Guid.NewGuid().ToString();
        await client.RegisterDeviceAsync(new RegisterDeviceRequestDto(deviceUuid, "PC", "windows", "0.1.0"));
        await client.ActivateTrialAsync();
        // This is a real reply from the stub, so each variant below differs from a valid config in
        // one field only.
        var (config, _, _) = await client.GetVpnConfigWithErrorAsync(deviceUuid, "amneziawg");
        // FixedReply ignores the request, so whatever device id this empty folder yields has no
        // effect on the reply.
        var identity = new DeviceIdentityService(new LocalSettingsStore(StubServer.NewFolder()));

        var otherTransport = config! with { Profile = config.Profile with { Transport = "wireguard" } };
        var result = await new VpnConfigService(Replying(HttpStatusCode.OK, JsonSerializer.Serialize(otherTransport)), identity).GetAmneziaWgProfileAsync();
        Assert.Equal((false, "Сервер вернул конфигурацию не для AmneziaWG."), (result.Success, result.ErrorMessage));

        var withoutKey = config with { Config = config.Config with { PrivateKey = null } };
        result = await new VpnConfigService(Replying(HttpStatusCode.OK, JsonSerializer.Serialize(withoutKey)), identity).GetAmneziaWgProfileAsync();
        Assert.Equal((false, "В ответе API не хватает полей AmneziaWG (ключи или endpoint)."), (result.Success, result.ErrorMessage));
    }

    [Fact]
    public async Task Profile_writer_names_the_file_from_the_label_and_drops_ipv6_routes_without_an_ipv6_address()
    {
        // The label " My Server " is trimmed, lowercased and has its space turned into a hyphen,
        // giving amneziawg-my-server.conf. The address list holds only an IPv4 address.
        var writer = new AmneziaWgProfileWriter(new AmneziaWgProfileWriterOptions { Mtu = 1420 });
        var profile = new AmneziaWgProfile(" My Server ", "vpn.example:51820", ["10.8.0.2/32"], [], ["0.0.0.0/0", "::/0"],
            "private", null, null, "server", null, null, null, null, null, null, null, null, null, null, null, null);

        var path = await writer.WriteAsync(profile);
        var text = await File.ReadAllTextAsync(path);
        Assert.Equal("amneziawg-my-server.conf", Path.GetFileName(path));
        Assert.Contains("MTU = 1420", text);
        Assert.Contains("AllowedIPs = 0.0.0.0/0" + Environment.NewLine, text);

        // With an IPv6 address added to Address, ::/0 is kept in AllowedIPs.
        text = await File.ReadAllTextAsync(await writer.WriteAsync(profile with { Address = ["10.8.0.2/32", "fd00::2/128"] }));
        Assert.Contains("AllowedIPs = 0.0.0.0/0, ::/0", text);
    }

    /// <summary>
    /// An ApiClient whose every request gets the given reply.
    /// </summary>
    private static ApiClient Replying(HttpStatusCode status, string json) =>
        new(new HttpClient(new FixedReply(status, json)) { BaseAddress = new Uri("https://127.0.0.1/api/v1/") });

    /// <summary>
    /// Answers every request with a new response carrying the same status and JSON body, and never
    /// inspects the request.
    /// </summary>
    private sealed class FixedReply(HttpStatusCode status, string json) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
    }
}
