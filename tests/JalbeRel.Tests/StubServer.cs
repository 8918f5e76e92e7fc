using System.Net;
using System.Net.Sockets;
using JalbeRel.Application.UseCases;
using JalbeRel.Contracts.Auth;
using JalbeRel.Desktop.Composition;
using JalbeRel.Infrastructure.Api;
using JalbeRel.Infrastructure.Auth;
using JalbeRel.Infrastructure.Configuration;
using JalbeRel.Infrastructure.Storage;
using JalbeRel.Stubs.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace JalbeRel.Tests;

[CollectionDefinition(Name)]
public sealed class StubServerCollection : ICollectionFixture<StubServer>
{
    public const string Name = "stub server";
}

/// <summary>
/// Starts the API stub from stubs/ on a loopback port of its own and points the program's
/// appsettings.json (read beside the test assembly) at it. The tests that use it run one after
/// another, since each composition takes its stored-session folder from XDG_DATA_HOME.
/// </summary>
public sealed class StubServer : IAsyncLifetime
{
    public const string Password = "secret123";
    private readonly string _urlLog = Path.Combine(Directory.CreateTempSubdirectory().FullName, "opened-urls.log");
    private WebApplication? _app;

    public StubState State { get; } = new();

    public int Port { get; } = FreePort();

    public ApiOptions Options => new() { BaseUrl = $"https://127.0.0.1:{Port}/api/v1/" };

    public async Task InitializeAsync()
    {
        _app = StubApi.Build(State, Port);
        await _app.StartAsync();
        File.WriteAllText(
            Path.Combine(AppContext.BaseDirectory, "appsettings.json"),
            $$"""{ "api": { "baseUrl": "{{Options.BaseUrl}}" }, "vpn": { "mode": "Stub" } }""");
        // The program hands URLs to the desktop's handler; the stand-in from stubs/ logs them.
        var stubs = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(stubs, "stubs", "xdg-open")))
        {
            stubs = Path.GetDirectoryName(stubs.TrimEnd('/'))!;
        }

        Environment.SetEnvironmentVariable("PATH", $"{Path.Combine(stubs, "stubs")}:{Environment.GetEnvironmentVariable("PATH")}");
        Environment.SetEnvironmentVariable("JALBEREL_URL_LOG", _urlLog);
    }

    public async Task DisposeAsync() => await _app!.StopAsync();

    /// <summary>
    /// The program's own composition, with the stored session in the given folder (a new one when
    /// none is given, as on a computer the program never ran on).
    /// </summary>
    public IServiceProvider Compose(string? dataHome = null)
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome ?? NewFolder());
        var services = ServiceRegistration.Build();
        // The store takes its folder from XDG_DATA_HOME when it is created: now, before the next Compose.
        services.GetRequiredService<LocalSettingsStore>();
        return services;
    }

    public async Task<(IServiceProvider Services, string Email)> SignedInAsync()
    {
        var services = Compose();
        var email = NewEmail();
        Assert.True((await services.GetRequiredService<RegisterUseCase>().ExecuteAsync(email, Password)).Success);
        return (services, email);
    }

    /// <summary>
    /// An ApiClient with the bearer token of a new account.
    /// </summary>
    public async Task<ApiClient> SignedInClientAsync()
    {
        var client = new ApiClient(ApiTransport.CreateClient(Options));
        var reply = await client.RegisterAsync(new RegisterRequestDto(NewEmail(), Password));
        client.SetBearerToken(reply.AccessToken);
        return client;
    }

    public async Task<string> WaitForOpenedUrlAsync()
    {
        for (var attempt = 0; attempt < 50 && !File.Exists(_urlLog); attempt++)
        {
            await Task.Delay(100);
        }

        return File.ReadAllLines(_urlLog).Last();
    }

    /// <summary>
    /// A session store in a folder of its own, empty.
    /// </summary>
    public static SessionManager NewSessionManager() => new(new TokenStore(new LocalSettingsStore(NewFolder())));

    /// <summary>
    /// An AuthService whose server is a loopback port nothing listens on.
    /// </summary>
    public static AuthService UnreachableAuth(SessionManager sessions) =>
        new(new ApiClient(ApiTransport.CreateClient(new ApiOptions { BaseUrl = $"https://127.0.0.1:{FreePort()}/api/v1/" })), sessions);

    public static string NewEmail() => $"pilot-{Guid.NewGuid():N}@example.com";

    public static string NewFolder() => Directory.CreateTempSubdirectory("jalberel-tests-").FullName;

    /// <summary>
    /// A loopback port nothing listens on once this returns.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
