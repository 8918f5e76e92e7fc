/*
 * Runs the startup sequence shown behind the splash screen: it disconnects any leftover VPN
 * tunnel, makes sure a device id exists, then tries to restore the session. It navigates to the
 * shell when the session is restored and to login otherwise. Each step updates Status for display,
 * and any failure stops navigation and raises NeedsRetry.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;
using JalbeRel.Application.UseCases;
using JalbeRel.Desktop.Navigation;

namespace JalbeRel.Desktop.ViewModels;

public sealed class SplashViewModel : ViewModelBase
{
    private readonly RestoreSessionUseCase _restoreSessionUseCase;
    private readonly IDeviceIdentityService _deviceIdentityService;
    private readonly INavigationService _navigationService;
    private readonly IVpnRuntime _vpnRuntime;
    private string _status = "Запуск орбиты...";
    private bool _needsRetry;
    /// <summary>
    /// Guards BootstrapAsync against overlapping runs.
    /// </summary>
    private bool _isBusy;

    public SplashViewModel(
        RestoreSessionUseCase restoreSessionUseCase,
        IDeviceIdentityService deviceIdentityService,
        INavigationService navigationService,
        IVpnRuntime vpnRuntime)
    {
        _restoreSessionUseCase = restoreSessionUseCase;
        _deviceIdentityService = deviceIdentityService;
        _navigationService = navigationService;
        _vpnRuntime = vpnRuntime;
    }

    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    public bool NeedsRetry
    {
        get => _needsRetry;
        private set => SetProperty(ref _needsRetry, value);
    }

    public async Task BootstrapAsync()
    {
        // A call made while a bootstrap is still running returns at once.
        if (_isBusy) return;
        _isBusy = true;
        NeedsRetry = false;
        try
        {
            Status = "Проверяем оставшийся VPN-туннель...";
            // Runs before any other step, and a failure here is reported by the general catch.
            await _vpnRuntime.DisconnectAsync();
            Status = "Подготовка устройства...";
            await _deviceIdentityService.GetOrCreateDeviceIdAsync();
            Status = "Восстанавливаем сеанс...";
            var sessionRestored = await _restoreSessionUseCase.ExecuteAsync();
            Status = sessionRestored ? "Открываем приложение..." : "Открываем вход...";
            _navigationService.NavigateTo(sessionRestored ? Routes.Shell : Routes.Login);
        }
        catch (SessionRestoreUnavailableException exception)
        {
            // Shows the exception's own message instead of the generic text.
            Status = exception.Message;
            NeedsRetry = true;
        }
        catch
        {
            Status = "Не удалось подготовить приложение. Если появился запрос прав администратора, подтвердите его и повторите попытку.";
            NeedsRetry = true;
        }
        finally
        {
            // Cleared even after a failure so that a later retry can run.
            _isBusy = false;
        }
    }
}
