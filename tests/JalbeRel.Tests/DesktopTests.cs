/*
 * Drives desktop view models against the shared stub server. It checks login form validation and
 * mode switching, Russian plural forms for device counts and days left, and that an expired trial
 * is not offered again. It also checks that the VPN screen cannot connect in stub mode and reports
 * a missing runtime folder in bundled mode. The subscription test edits the stub's in-memory
 * account directly to set end dates the API alone could not produce.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Services;
using JalbeRel.Application.UseCases;
using JalbeRel.Desktop.ViewModels;
using JalbeRel.Vpn.Runtime;
using Microsoft.Extensions.DependencyInjection;

namespace JalbeRel.Tests;

[Collection(StubServerCollection.Name)]
public sealed class DesktopTests(StubServer server)
{
    [Fact]
    public async Task Login_form_refuses_empty_fields_and_mismatched_passwords_and_mode_switch_clears_messages()
    {
        // Composed without signing in; only local form checks are exercised here.
        var login = server.Compose().GetRequiredService<LoginViewModel>();

        // Submitting with both fields empty must fail before any server call.
        await login.SubmitAsync();
        Assert.Equal("Укажите email и пароль.", login.ErrorMessage);

        // Switching mode clears the previous error and relabels the action button.
        login.SwitchToRegistration();
        Assert.Null(login.ErrorMessage);
        Assert.Equal("Создать аккаунт", login.ActionButtonText);
        login.Email = StubServer.NewEmail();
        login.Password = StubServer.Password;
        // Email and password are valid, so only the confirmation mismatch can cause the error.
        login.ConfirmPassword = "other";
        await login.SubmitAsync();
        Assert.Equal("Пароли не совпадают.", login.ErrorMessage);

        login.SwitchToLogin();
        Assert.Null(login.ErrorMessage);
        Assert.Equal("Войти", login.ActionButtonText);
    }

    [Fact]
    public async Task Devices_count_takes_the_russian_plural()
    {
        var (services, _) = await server.SignedInAsync();
        var deviceService = services.GetRequiredService<IDeviceService>();
        var devices = services.GetRequiredService<DevicesViewModel>();

        // A newly signed-in account has no devices yet, which has its own wording instead of a
        // count.
        await devices.LoadAsync();
        Assert.Equal("Нет активных устройств", devices.Status);

        await deviceService.RegisterCurrentDeviceAsync(Guid.NewGuid().ToString());
        await deviceService.RegisterCurrentDeviceAsync(Guid.NewGuid().ToString());
        await devices.LoadAsync();
        // Two devices take the "устройства" form, used after 2 to 4; the 3 matches the stub's
        // DeviceLimit.
        Assert.Equal("2 устройства из 3", devices.Status);
    }

    [Fact]
    public async Task Subscription_days_take_the_russian_plural_and_an_expired_trial_is_not_offered_again()
    {
        var (services, _) = await server.SignedInAsync();
        // Activation sets PlanType, so the account is past the point where a trial can be offered.
        await services.GetRequiredService<ActivateTrialUseCase>().ExecuteAsync();
        var session = await services.GetRequiredService<ISessionManager>().GetSessionAsync();
        // Authenticate returns the stub's own Account object, so assigning EndsAt below changes
        // what the next subscription call reports.
        var account = server.State.Authenticate($"Bearer {session.AccessToken}");
        var subscription = services.GetRequiredService<SubscriptionViewModel>();

        // Noon of tomorrow's local date is expected to read as one day left, in the singular
        // "день".
        account.EndsAt = DateTimeOffset.Now.Date.AddDays(1).AddHours(12);
        await subscription.LoadAsync();
        Assert.EndsWith("осталось 1 день", subscription.TrialExpiryText);

        // Three days take the "дня" form, like 2 and 4.
        account.EndsAt = DateTimeOffset.Now.Date.AddDays(3).AddHours(12);
        await subscription.LoadAsync();
        Assert.EndsWith("осталось 3 дня", subscription.TrialExpiryText);

        // A past end date with a plan set makes the stub report "expired" and no VPN access.
        // Because a plan type exists, the trial must not be offered again and the button offers
        // renewal.
        account.EndsAt = DateTimeOffset.Now.AddDays(-1);
        await subscription.LoadAsync();
        Assert.True(subscription.IsSubscriptionExpired);
        Assert.False(subscription.CanActivateTrial);
        Assert.Equal(("Истекла", "Продлить подписку"), (subscription.Status, subscription.PaymentButtonLabel));
    }

    [Fact]
    public async Task Vpn_screen_never_connects_in_stub_mode_and_reports_missing_runtime_files_in_bundled_mode()
    {
        var (services, _) = await server.SignedInAsync();
        var stubScreen = services.GetRequiredService<MainVpnViewModel>();
        // In stub mode the screen refreshes but never enables Connect. Calling ConnectAsync anyway
        // must leave it switched off.
        await stubScreen.RefreshAsync();
        Assert.False(stubScreen.ConnectCanExecute);
        await stubScreen.ConnectAsync();
        Assert.Equal("VPN ВЫКЛЮЧЕН", stubScreen.Status);

        // The runtime root points at a folder that was never created, so the bundled resolver
        // cannot find the AmneziaWG directory.
        var bundled = new AmneziaWgRuntimeOptions { Mode = AmneziaWgRuntimeMode.Bundled, BundledRuntimeRoot = Path.Combine(StubServer.NewFolder(), "missing") };
        // Built by hand so the bundled options and resolver replace the composed ones while the
        // signed-in services are reused.
        var bundledScreen = new MainVpnViewModel(
            services.GetRequiredService<VpnConnectionManager>(),
            services.GetRequiredService<GetSubscriptionUseCase>(),
            services.GetRequiredService<GetDevicesUseCase>(),
            bundled,
            new BundledRuntimeResolver(bundled));
        // Refreshing alone surfaces the missing directory as a VPN error and keeps Connect
        // disabled.
        await bundledScreen.RefreshAsync();
        Assert.Equal("ОШИБКА VPN", bundledScreen.Status);
        Assert.StartsWith("Не найден каталог AmneziaWG", bundledScreen.StatusMessage);
        Assert.False(bundledScreen.ConnectCanExecute);
    }
}
