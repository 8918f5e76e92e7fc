/*
 * Builds the application's dependency injection container from configuration loaded once at
 * startup. The configuration object and its Api and Vpn sections are registered as singletons so
 * services can take them as dependencies. Services, use cases, the VPN runtime, navigation and the
 * main window are singletons shared for the provider's lifetime, while view models are transient.
 * Which VPN runtime is registered depends on the configured mode and is fixed when Build runs.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Services;
using JalbeRel.Application.UseCases;
using JalbeRel.Desktop.Configuration;
using JalbeRel.Desktop.Navigation;
using JalbeRel.Desktop.ViewModels;
using JalbeRel.Infrastructure.Api;
using JalbeRel.Infrastructure.Auth;
using JalbeRel.Infrastructure.Configuration;
using JalbeRel.Infrastructure.Devices;
using JalbeRel.Infrastructure.Payments;
using JalbeRel.Infrastructure.Subscription;
using JalbeRel.Infrastructure.System;
using JalbeRel.Infrastructure.Storage;
using JalbeRel.Infrastructure.User;
using JalbeRel.Infrastructure.Vpn;
using Microsoft.Extensions.DependencyInjection;
using JalbeRel.Vpn.Runtime;

namespace JalbeRel.Desktop.Composition;

public static class ServiceRegistration
{
    public static IServiceProvider Build()
    {
        var services = new ServiceCollection();
        var appConfiguration = AppConfiguration.Load();

        services.AddSingleton(appConfiguration);
        services.AddSingleton(appConfiguration.Api);
        // A factory delegate is used, so the client is created on first resolution rather than
        // here, from the captured Api section.
        services.AddSingleton(_ => ApiTransport.CreateClient(appConfiguration.Api));
        services.AddSingleton<ApiClient>();
        services.AddSingleton<TokenStore>();
        services.AddSingleton<LocalSettingsStore>();
        services.AddSingleton<ISessionManager, SessionManager>();
        services.AddSingleton<IAuthService, AuthService>();
        services.AddSingleton<IDeviceIdentityService, DeviceIdentityService>();
        services.AddSingleton<IDeviceService, DeviceService>();
        services.AddSingleton<ISubscriptionService, SubscriptionService>();
        services.AddSingleton<IBrowserService, BrowserService>();
        services.AddSingleton<IPaymentService, PaymentService>();
        // The pattern `is > 0` accepts only a present value above zero, so null, zero or a
        // negative MTU falls back to 1280. For example, null gives 1280 and 1420 stays 1420.
        var amneziaWgMtu = appConfiguration.Vpn.Mtu is > 0
            ? appConfiguration.Vpn.Mtu.Value
            : 1280;
        // Registered as a ready-made instance, so every resolution of
        // AmneziaWgProfileWriterOptions returns this object with the computed MTU.
        services.AddSingleton(new AmneziaWgProfileWriterOptions { Mtu = amneziaWgMtu });
        services.AddSingleton<IAmneziaWgProfileWriter, AmneziaWgProfileWriter>();
        services.AddSingleton<IProcessLauncher, ProcessLauncher>();
        services.AddSingleton<IBundledRuntimeResolver, BundledRuntimeResolver>();
        services.AddSingleton<IAmneziaWgTunnelServiceProbe, AmneziaWgTunnelServiceProbe>();
        services.AddSingleton<IUserService, UserService>();
        services.AddSingleton<IVpnConfigService, VpnConfigService>();
        // Registration order does not affect resolution, because dependencies are only resolved
        // after the provider is built below.
        services.AddSingleton(appConfiguration.Vpn);
        services.AddSingleton<RestoreSessionUseCase>();
        services.AddSingleton<LoginUseCase>();
        services.AddSingleton<RegisterUseCase>();
        services.AddSingleton<LogoutUseCase>();
        services.AddSingleton<GetProfileUseCase>();
        services.AddSingleton<GetSubscriptionUseCase>();
        services.AddSingleton<ActivateTrialUseCase>();
        services.AddSingleton<GetDevicesUseCase>();
        services.AddSingleton<RemoveDeviceUseCase>();
        services.AddSingleton<OpenPaymentUseCase>();
        services.AddSingleton<GetPaymentCheckoutUrlUseCase>();
        services.AddSingleton<RegisterCurrentDeviceUseCase>();
        services.AddSingleton<GetVpnProfileUseCase>();
        services.AddSingleton<VpnConnectionManager>();
        // Only the Bundled mode gets the real adapter, and every other mode value gets
        // StubVpnRuntime. Changing the mode later has no effect on this provider.
        if (appConfiguration.Vpn.Mode == AmneziaWgRuntimeMode.Bundled)
        {
            services.AddSingleton<IVpnRuntime, AmneziaWgRuntimeAdapter>();
        }
        else
        {
            services.AddSingleton<IVpnRuntime, StubVpnRuntime>();
        }
        services.AddSingleton<INavigationService, NavigationService>();
        // Each resolution creates a new view model, but the singletons it depends on are shared.
        services.AddTransient<SplashViewModel>();
        services.AddTransient<LoginViewModel>();
        services.AddTransient<ShellViewModel>();
        services.AddTransient<MainVpnViewModel>();
        services.AddTransient<SubscriptionViewModel>();
        services.AddTransient<DevicesViewModel>();
        services.AddTransient<ProfileViewModel>();
        // A singleton, so every resolution returns the same window instance.
        services.AddSingleton<MainWindow>();

        // All registrations must come before this call.
        return services.BuildServiceProvider();
    }
}
