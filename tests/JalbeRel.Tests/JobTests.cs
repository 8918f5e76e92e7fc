/*
 * Drives one user job per test through the program's own composition from ServiceRegistration, so
 * view models, use cases and services are wired as in the running program and call the stub server
 * over HTTPS. Each Compose call points XDG_DATA_HOME at a fresh folder unless one is passed, which
 * gives every test an empty session store. Passing one folder to several compositions acts as
 * restarting the program on the same computer. Where only the server can show an effect, the
 * assertions read the stub's State.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;
using JalbeRel.Application.Services;
using JalbeRel.Application.UseCases;
using JalbeRel.Desktop.ViewModels;
using JalbeRel.Infrastructure.Storage;
using JalbeRel.Stubs.Api;
using Microsoft.Extensions.DependencyInjection;

namespace JalbeRel.Tests;

/// <summary>
/// One test a job, through the view models, use cases and services that ServiceRegistration joins,
/// against the API stub.
/// </summary>
[Collection(StubServerCollection.Name)]
public sealed class JobTests(StubServer server)
{
    /// <summary>
    /// A fresh folder holds no tokens, so bootstrap must take the login route without asking for a
    /// retry.
    /// </summary>
    [Fact]
    public async Task Start_without_stored_tokens_creates_the_device_id_and_goes_to_login()
    {
        var services = server.Compose();
        var splash = services.GetRequiredService<SplashViewModel>();

        await splash.BootstrapAsync();

        Assert.Equal("Открываем вход...", splash.Status);
        Assert.False(splash.NeedsRetry);
        // The device id is created on first start, before anyone signs in, and kept under the
        // device_uuid key in the local settings.
        Assert.False(string.IsNullOrWhiteSpace(await services.GetRequiredService<LocalSettingsStore>().GetStringAsync("device_uuid")));
    }

    [Fact]
    public async Task Register_creates_the_account_and_keeps_its_session()
    {
        var services = server.Compose();
        var login = services.GetRequiredService<LoginViewModel>();
        // Switching mode makes SubmitAsync register rather than log in, and ConfirmPassword is
        // given the same value as Password.
        login.SwitchToRegistration();
        login.Email = StubServer.NewEmail();
        login.Password = login.ConfirmPassword = StubServer.Password;

        await login.SubmitAsync();

        Assert.Null(login.ErrorMessage);
        Assert.Null(login.InfoMessage);
        Assert.True((await services.GetRequiredService<ISessionManager>().GetSessionAsync()).HasTokens);
    }

    [Fact]
    public async Task Login_with_the_right_password_stores_the_session()
    {
        var (_, email) = await server.SignedInAsync();
        // This second composition has its own folder, since SignedInAsync's tokens were stored
        // elsewhere, so only this login can store a session here.
        var services = server.Compose();
        var login = services.GetRequiredService<LoginViewModel>();
        login.Email = email;
        login.Password = StubServer.Password;

        await login.SubmitAsync();

        Assert.Null(login.ErrorMessage);
        Assert.True((await services.GetRequiredService<ISessionManager>().GetSessionAsync()).HasTokens);
    }

    [Fact]
    public async Task Next_start_restores_the_session_and_a_revoked_refresh_token_clears_it()
    {
        // One folder is reused by three compositions, each acting as a new start of the program on
        // the same computer.
        var dataHome = StubServer.NewFolder();
        var first = server.Compose(dataHome);
        Assert.True((await first.GetRequiredService<RegisterUseCase>().ExecuteAsync(StubServer.NewEmail(), StubServer.Password)).Success);
        var stale = await first.GetRequiredService<ISessionManager>().GetSessionAsync();

        var second = server.Compose(dataHome);
        // Restoring refreshes with the stored pair, so the pair saved by the first composition is
        // no longer valid on the server.
        Assert.True(await second.GetRequiredService<RestoreSessionUseCase>().ExecuteAsync());

        // That refresh rotated the pair, so the first refresh token is revoked now.
        await second.GetRequiredService<ISessionManager>().SaveTokensAsync(stale.AccessToken!, stale.RefreshToken!);
        var third = server.Compose(dataHome);
        // The refused refresh makes restore fail and also wipes the stored tokens.
        Assert.False(await third.GetRequiredService<RestoreSessionUseCase>().ExecuteAsync());
        Assert.False((await third.GetRequiredService<ISessionManager>().GetSessionAsync()).HasTokens);
    }

    [Fact]
    public async Task Shell_registers_this_device_and_names_the_user()
    {
        var (services, email) = await server.SignedInAsync();
        var shell = services.GetRequiredService<ShellViewModel>();

        await shell.LoadAsync();

        Assert.Equal($"{email} · email подтвержден", shell.UserSummary);
        var deviceId = await services.GetRequiredService<IDeviceIdentityService>().GetOrCreateDeviceIdAsync();
        // LoadAsync registered the id the identity service reports, so the server's device list
        // contains it.
        Assert.Contains(await services.GetRequiredService<GetDevicesUseCase>().ExecuteAsync(), device => device.DeviceUuid == deviceId);
    }

    [Fact]
    public async Task Vpn_screen_fetches_this_devices_config_only_with_a_subscription()
    {
        var (services, _) = await server.SignedInAsync();
        await services.GetRequiredService<ShellViewModel>().LoadAsync();
        var manager = services.GetRequiredService<VpnConnectionManager>();

        // A new account has no active subscription, so connecting fails with this text.
        Assert.Equal(
            (VpnConnectionState.Failed, "Подписка неактивна. Оформите подписку и повторите попытку."),
            await manager.ConnectAsync());

        await services.GetRequiredService<ActivateTrialUseCase>().ExecuteAsync();
        // The config is now fetched, but the appsettings.json written by StubServer sets the vpn
        // mode to Stub, so the runtime still reports Failed.
        var (state, message) = await manager.ConnectAsync();
        Assert.Equal(VpnConnectionState.Failed, state);
        Assert.StartsWith("Конфиг с backend получен, но режим Stub", message);

        var screen = services.GetRequiredService<MainVpnViewModel>();
        await screen.RefreshAsync();
        // The fresh trial lasts 7 days, and the one device registered during the shell load counts
        // against the limit of 3.
        Assert.Equal("ПРОБНЫЙ ПЕРИОД", screen.SubscriptionTitle);
        Assert.Equal("Истекает через 7 дней", screen.SubscriptionExpiry);
        Assert.Equal("1 из 3", screen.DevicesSummary);
    }

    [Fact]
    public async Task Subscription_activates_the_trial_once_and_opens_the_payment_link()
    {
        var (services, _) = await server.SignedInAsync();
        var subscription = services.GetRequiredService<SubscriptionViewModel>();
        await subscription.LoadAsync();
        Assert.True(subscription.CanActivateTrial);

        // Activation is offered only once: after it, LoadAsync turns CanActivateTrial off.
        await subscription.ActivateTrialAsync();
        Assert.Equal("Пробный период на 7 дней активирован.", subscription.ActionMessage);

        await subscription.LoadAsync();
        Assert.False(subscription.CanActivateTrial);
        Assert.Equal("Активна", subscription.Status);
        Assert.Equal("Пробный полёт", subscription.TrialPlanTitle);

        // The payment link goes to the xdg-open script that StubServer put first on PATH, which
        // writes it to the JALBEREL_URL_LOG file. WaitForOpenedUrlAsync polls for that file up to
        // 50 times at 100 ms and returns its last line.
        await subscription.OpenPaymentAsync();
        Assert.StartsWith("https://pay.tunnel-service.example/tonconnect/", await server.WaitForOpenedUrlAsync());
    }

    [Fact]
    public async Task Devices_lists_this_device_and_removes_it()
    {
        var (services, _) = await server.SignedInAsync();
        // Registered explicitly so the list holds exactly this one device.
        await services.GetRequiredService<RegisterCurrentDeviceUseCase>().ExecuteAsync();
        var devices = services.GetRequiredService<DevicesViewModel>();

        await devices.LoadAsync();
        Assert.Equal("1 устройство из 3", devices.Status);

        // Assert.Single returns the only entry, which is then removed through the view model.
        await devices.RemoveAsync(Assert.Single(devices.Devices));
        Assert.Empty(devices.Devices);
        Assert.Equal("Нет активных устройств", devices.Status);
    }

    [Fact]
    public async Task Profile_shows_the_account_plan_and_devices()
    {
        var (services, email) = await server.SignedInAsync();
        await services.GetRequiredService<ActivateTrialUseCase>().ExecuteAsync();
        var profile = services.GetRequiredService<ProfileViewModel>();

        await profile.LoadAsync();

        Assert.Equal(email, profile.Email);
        // The pilot number is not fixed, so only its form is checked.
        Assert.Matches(@"^ПИЛОТ #\d+$", profile.PilotLabel);
        Assert.Equal(("Пробный полёт", "АКТИВЕН", "1 / 3"), (profile.PlanTitle, profile.PlanBadge, profile.DevicesBadge));
        Assert.StartsWith("Доступ до ", profile.PlanDetails);
    }

    [Fact]
    public async Task Logout_clears_the_stored_tokens_and_revokes_the_server_session()
    {
        var (services, _) = await server.SignedInAsync();
        var sessionManager = services.GetRequiredService<ISessionManager>();
        var session = await sessionManager.GetSessionAsync();

        await services.GetRequiredService<ShellViewModel>().LogoutAsync();

        Assert.False((await sessionManager.GetSessionAsync()).HasTokens);
        // Authenticate on the stub's state throws for the old access token, which shows that
        // logout revoked the session on the server and not only locally.
        Assert.Throws<StubApiException>(() => server.State.Authenticate($"Bearer {session.AccessToken}"));
    }
}
