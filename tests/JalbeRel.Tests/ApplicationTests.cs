/*
 * Checks application-layer behavior in three ways. VpnConnectionManager must turn a failed config
 * fetch into a fixed user text. Trial activation must fail when the account's device slots are
 * full. Session restore must return false when no tokens are stored. Only the trial test talks to
 * the shared stub server; the other two build their collaborators by hand.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;
using JalbeRel.Application.Services;
using JalbeRel.Application.UseCases;
using JalbeRel.Contracts.Devices;
using JalbeRel.Vpn.Runtime;
using Microsoft.Extensions.DependencyInjection;

namespace JalbeRel.Tests;

[Collection(StubServerCollection.Name)]
public sealed class ApplicationTests(StubServer server)
{
    [Theory]
    [InlineData("SUBSCRIPTION_INACTIVE", "any", "Подписка неактивна. Оформите подписку и повторите попытку.")]
    [InlineData("DEVICE_NOT_FOUND", "any", "Устройство не найдено. Перезайдите в приложение.")]
    [InlineData("UNSUPPORTED_TRANSPORT", "any", "Этот тип VPN на сервере не поддерживается.")]
    [InlineData("X", "Timeout", "Timeout (X)")]
    [InlineData("X", " ", "Ошибка: X")]
    [InlineData(null, "Сервер недоступен", "Сервер недоступен")]
    public async Task Connect_turns_config_error_codes_into_texts(string? code, string message, string expected)
    {
        // FailingConfigService makes every fetch fail with the given code and message, so only the
        // manager's error-to-text mapping decides the result.
        var manager = new VpnConnectionManager(new FailingConfigService(code, message), new StubVpnRuntime());

        // Expected mapping from the data rows: a known code gives its own text. An unknown code
        // "X" gives "message (code)", or "Ошибка: code" when the message is blank. A null code
        // passes the message through.
        Assert.Equal((VpnConnectionState.Failed, expected), await manager.ConnectAsync());
    }

    [Fact]
    public async Task Trial_is_not_activated_when_this_device_cannot_be_registered()
    {
        var (services, _) = await server.SignedInAsync();
        var devices = services.GetRequiredService<IDeviceService>();
        // Three registrations fill the stub's DeviceLimit of 3, so any further new device uuid is
        // refused.
        for (var device = 0; device < 3; device++)
        {
            Assert.True(await devices.RegisterCurrentDeviceAsync(Guid.NewGuid().ToString()));
        }

        // The use case is expected to throw with the device-limit text rather than activate
        // anyway.
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => services.GetRequiredService<ActivateTrialUseCase>().ExecuteAsync());

        Assert.Equal("Достигнут лимит устройств. Освободите слот и повторите попытку.", refused.Message);
        // A null type means the stub account still has no plan, so no trial was started.
        Assert.Null((await services.GetRequiredService<GetSubscriptionUseCase>().ExecuteAsync()).Type);
    }

    [Fact]
    public async Task Restore_without_stored_tokens_asks_no_server()
    {
        var sessions = StubServer.NewSessionManager();

        // With nothing stored, ExecuteAsync is expected to report false; the auth built by
        // UnreachableAuth has no server to reach.
        Assert.False(await new RestoreSessionUseCase(sessions, StubServer.UnreachableAuth(sessions)).ExecuteAsync());
    }

    /// <summary>
    /// Fake config service that always completes at once with a failed result carrying no profile
    /// and ignores the cancellation token.
    /// </summary>
    private sealed class FailingConfigService(string? code, string message) : IVpnConfigService
    {
        public Task<VpnProfileFetchResult> GetAmneziaWgProfileAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult(new VpnProfileFetchResult(false, null, code, message));
    }
}
