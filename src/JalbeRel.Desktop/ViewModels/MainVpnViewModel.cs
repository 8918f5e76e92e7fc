/*
 * Drives the main VPN screen: it turns tunnel state from VpnConnectionManager, bundled-runtime
 * readiness and the subscription and device summaries into display strings, brushes and command
 * availability. ConnectAsync and DisconnectAsync set _isOperationInProgress and bump
 * _operationVersion while they await the manager. RefreshConnectionStatusAsync uses both to skip a
 * status poll that starts during a user action, or to discard one that returns after an action
 * began. Every computed property is read-only with no setter. The UI therefore only sees new
 * values when NotifyCommandState raises their change events, which ApplyStatus, the operations and
 * RefreshSummaryAsync all do.
 */
using Microsoft.UI.Xaml.Media;
using JalbeRel.Application.Models;
using JalbeRel.Application.Services;
using JalbeRel.Application.UseCases;
using Windows.UI;
using JalbeRel.Vpn.Runtime;

namespace JalbeRel.Desktop.ViewModels;

public sealed class MainVpnViewModel : ViewModelBase
{
    /// <summary>
    /// Static and shared by every instance; each accent has a matching tint below with the same RGB
    /// at alpha 32 for translucent backgrounds.
    /// </summary>
    private static readonly Brush ConnectedAccent =
        new SolidColorBrush(Color.FromArgb(255, 29, 209, 161));
    private static readonly Brush DisconnectedAccent =
        new SolidColorBrush(Color.FromArgb(255, 255, 106, 0));
    private static readonly Brush ConnectingAccent =
        new SolidColorBrush(Color.FromArgb(255, 255, 210, 77));
    private static readonly Brush FailedAccent =
        new SolidColorBrush(Color.FromArgb(255, 255, 85, 85));

    private static readonly Brush ConnectedTint =
        new SolidColorBrush(Color.FromArgb(32, 29, 209, 161));
    private static readonly Brush DisconnectedTint =
        new SolidColorBrush(Color.FromArgb(32, 255, 106, 0));
    private static readonly Brush ConnectingTint =
        new SolidColorBrush(Color.FromArgb(32, 255, 210, 77));
    private static readonly Brush FailedTint =
        new SolidColorBrush(Color.FromArgb(32, 255, 85, 85));

    private readonly VpnConnectionManager _vpnConnectionManager;
    private readonly GetSubscriptionUseCase _getSubscriptionUseCase;
    private readonly GetDevicesUseCase _getDevicesUseCase;
    private readonly AmneziaWgRuntimeOptions _vpnOptions;
    private readonly IBundledRuntimeResolver _bundledRuntime;
    /// <summary>
    /// Starts at the enum's default value and changes only through ApplyStatus, never through the
    /// disconnect progress flag.
    /// </summary>
    private VpnConnectionState _connectionState;
    private string _status = "VPN ВЫКЛЮЧЕН";
    private string _statusMessage = "Нажмите на метеорит, чтобы подключиться.";
    private SubscriptionSummary? _subscription;
    private int _devicesCount;
    private string? _runtimeReadinessMessage;
    /// <summary>
    /// True until a Bundled readiness check fails, so a fresh instance does not block Connect
    /// before RefreshAsync runs.
    /// </summary>
    private bool _runtimeFilesOk = true;
    private bool _isOperationInProgress;
    /// <summary>
    /// Only drives the look of StatusAccentBrush, StatusTintBrush and StatusIndicator during a
    /// disconnect; _connectionState keeps its earlier value until the manager answers.
    /// </summary>
    private bool _isDisconnecting;
    /// <summary>
    /// Incremented at the start of each connect or disconnect so a status poll can tell its result
    /// is stale: a poll captures 0, the user connects (version 1), and the poll's late answer is
    /// dropped.
    /// </summary>
    private int _operationVersion;

    public MainVpnViewModel(
        VpnConnectionManager vpnConnectionManager,
        GetSubscriptionUseCase getSubscriptionUseCase,
        GetDevicesUseCase getDevicesUseCase,
        AmneziaWgRuntimeOptions vpnOptions,
        IBundledRuntimeResolver bundledRuntime)
    {
        _vpnConnectionManager = vpnConnectionManager;
        _getSubscriptionUseCase = getSubscriptionUseCase;
        _getDevicesUseCase = getDevicesUseCase;
        _vpnOptions = vpnOptions;
        _bundledRuntime = bundledRuntime;
    }

    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    public string Transport => "AmneziaWG";
    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// _isDisconnecting wins over the stored state, so a Connected tunnel being stopped shows the
    /// connecting colours.
    /// </summary>
    public Brush StatusAccentBrush => _isDisconnecting
        ? ConnectingAccent
        : _connectionState switch
        {
            VpnConnectionState.Connected => ConnectedAccent,
            VpnConnectionState.Connecting => ConnectingAccent,
            VpnConnectionState.Failed => FailedAccent,
            _ => DisconnectedAccent
        };

    public Brush StatusTintBrush => _isDisconnecting
        ? ConnectingTint
        : _connectionState switch
        {
            VpnConnectionState.Connected => ConnectedTint,
            VpnConnectionState.Connecting => ConnectingTint,
            VpnConnectionState.Failed => FailedTint,
            _ => DisconnectedTint
        };

    public string StatusIndicator => _isDisconnecting
        ? "ОТКЛЮЧЕНИЕ"
        : _connectionState switch
        {
            VpnConnectionState.Connected => "ТУННЕЛЬ ЗАПУЩЕН",
            VpnConnectionState.Connecting => "ПОДКЛЮЧЕНИЕ",
            VpnConnectionState.Failed => "ТРЕБУЕТСЯ ВНИМАНИЕ",
            _ => "СОЕДИНЕНИЯ НЕТ"
        };

    /// <summary>
    /// Checks the in-progress flag first, so during an operation the label is the wait text even if
    /// _connectionState is already Connected.
    /// </summary>
    public string MeteorActionLabel => _isOperationInProgress
        ? "Подождите, выполняется операция"
        : _connectionState == VpnConnectionState.Connected
            ? "Отключить VPN"
            : "Подключить VPN";

    /// <summary>
    /// Connect needs the Bundled runtime mode and present runtime files. Outside Bundled mode the button
    /// can still disconnect but never connect.
    /// </summary>
    public bool ConnectCanExecute => !_isOperationInProgress
                                    && _runtimeFilesOk
                                    && _vpnOptions.Mode == AmneziaWgRuntimeMode.Bundled
                                    && _connectionState is not (VpnConnectionState.Connecting or VpnConnectionState.Connected);

    /// <summary>
    /// The `is Connected or Connecting` pattern binds as one pattern, so this means not busy and
    /// state is either of the two.
    /// </summary>
    public bool DisconnectCanExecute => !_isOperationInProgress
                                      && _connectionState is VpnConnectionState.Connected or VpnConnectionState.Connecting;

    public bool CanUseMeteorAction => ConnectCanExecute || DisconnectCanExecute;
    public string SubscriptionTitle => _subscription is null
        ? "ПОДПИСКА"
        : BuildSubscriptionTitle(_subscription);

    public string SubscriptionExpiry => BuildSubscriptionExpiry(_subscription);

    /// <summary>
    /// Active devices are clamped to the 0..3 range, e.g. 5 active devices read "3 из 3" and a
    /// negative count reads "0 из 3".
    /// </summary>
    public string DevicesSummary => $"{Math.Clamp(_devicesCount, 0, 3)} из 3";

    /// <summary>
    /// Reloads subscription and devices, then rechecks runtime files in Bundled mode, then the tunnel
    /// status. A failed readiness check still queries the status, so a tunnel that is already
    /// running is shown as connected, not failed.
    /// </summary>
    public async Task RefreshAsync()
    {
        await RefreshSummaryAsync();

        // Outside Bundled mode no files are checked, and the flag and message are reset so an
        // earlier failure does not linger.
        if (_vpnOptions.Mode == AmneziaWgRuntimeMode.Bundled)
        {
            _runtimeFilesOk = _bundledRuntime.TryGetReadiness(out var runtimeMessage);
            _runtimeReadinessMessage = runtimeMessage;
        }
        else
        {
            _runtimeFilesOk = true;
            _runtimeReadinessMessage = null;
        }

        await RefreshConnectionStatusAsync();
    }

    public async Task RefreshConnectionStatusAsync()
    {
        // Skips polling while connect or disconnect runs, since their own result will be applied
        // when they finish.
        if (_isOperationInProgress)
        {
            return;
        }

        var operationVersion = _operationVersion;
        try
        {
            var (state, message) = await _vpnConnectionManager.GetStatusAsync();
            // Rechecked after the await because an operation may have started, or started and
            // finished, while the manager was answering.
            if (_isOperationInProgress || operationVersion != _operationVersion)
            {
                return;
            }

            if (!_runtimeFilesOk && state != VpnConnectionState.Connected)
            {
                // Falls back to a fixed text when the resolver gave no message.
                ApplyStatus(VpnConnectionState.Failed, _runtimeReadinessMessage ?? "Не найдены файлы AmneziaWG.");
                return;
            }

            ApplyStatus(state, message);
        }
        catch (Exception exception)
        {
            if (!_isOperationInProgress && operationVersion == _operationVersion)
            {
                ApplyStatus(VpnConnectionState.Failed, $"Не удалось проверить VPN: {exception.Message}");
            }
        }
    }

    public async Task ConnectAsync()
    {
        if (!ConnectCanExecute)
        {
            return;
        }

        // Readiness is checked again because files may have gone since the last refresh; a failure
        // updates the cached flag so ConnectCanExecute turns false.
        if (_vpnOptions.Mode == AmneziaWgRuntimeMode.Bundled && !_bundledRuntime.TryGetReadiness(out var runtimeMessage))
        {
            _runtimeFilesOk = false;
            _runtimeReadinessMessage = runtimeMessage;
            ApplyStatus(VpnConnectionState.Failed, runtimeMessage ?? "Нет файлов AmneziaWG.");
            return;
        }

        // Set before any await so a second click and polls are blocked, and
        // ApplyStatus(Connecting) immediately disables Connect and enables nothing else.
        _isOperationInProgress = true;
        _operationVersion++;
        ApplyStatus(VpnConnectionState.Connecting, "Запускаем туннель AmneziaWG.");

        try
        {
            var (state, message) = await _vpnConnectionManager.ConnectAsync();
            ApplyStatus(state, message);
        }
        catch (Exception exception)
        {
            ApplyStatus(VpnConnectionState.Failed, $"Не удалось подключить VPN: {exception.Message}");
        }
        finally
        {
            // ApplyStatus above notified while the flag was still true, so this notify makes the
            // labels and can-execute values recompute with it cleared.
            _isOperationInProgress = false;
            NotifyCommandState();
        }
    }

    public async Task DisconnectAsync()
    {
        if (!DisconnectCanExecute)
        {
            return;
        }

        _isOperationInProgress = true;
        _operationVersion++;
        // Status texts are set directly instead of through ApplyStatus so _connectionState stays
        // Connected or Connecting until the manager reports the real outcome.
        _isDisconnecting = true;
        Status = "ОТКЛЮЧЕНИЕ";
        StatusMessage = "Останавливаем туннель AmneziaWG.";
        NotifyCommandState();

        try
        {
            var (state, message) = await _vpnConnectionManager.DisconnectAsync();
            ApplyStatus(state, message);
        }
        catch (Exception exception)
        {
            ApplyStatus(VpnConnectionState.Failed, $"Не удалось отключить VPN: {exception.Message}");
        }
        finally
        {
            _isDisconnecting = false;
            _isOperationInProgress = false;
            NotifyCommandState();
        }
    }

    /// <summary>
    /// Failures are swallowed: a failed subscription load leaves it null (generic title and the
    /// load-failure expiry text), a failed device load counts as 0.
    /// </summary>
    private async Task RefreshSummaryAsync()
    {
        try
        {
            _subscription = await _getSubscriptionUseCase.ExecuteAsync();
        }
        catch
        {
            _subscription = null;
        }

        try
        {
            var devices = await _getDevicesUseCase.ExecuteAsync();
            _devicesCount = devices.Count(device => device.IsActive);
        }
        catch
        {
            _devicesCount = 0;
        }

        NotifyCommandState();
    }

    /// <summary>
    /// For Connecting and Failed, a non-blank caller message is shown as is; Connected and
    /// Disconnected always use fixed texts.
    /// </summary>
    private void ApplyStatus(VpnConnectionState state, string? message)
    {
        _connectionState = state;
        Status = state switch
        {
            VpnConnectionState.Connected => "VPN ВКЛЮЧЕН",
            VpnConnectionState.Connecting => "ПОДКЛЮЧЕНИЕ",
            VpnConnectionState.Failed => "ОШИБКА VPN",
            _ => "VPN ВЫКЛЮЧЕН"
        };

        StatusMessage = state switch
        {
            VpnConnectionState.Disconnected => "Нажмите на метеорит, чтобы подключиться.",
            VpnConnectionState.Connected => "Туннель AmneziaWG запущен. Нажмите, чтобы отключить.",
            VpnConnectionState.Connecting when string.IsNullOrWhiteSpace(message) => "Запускаем туннель AmneziaWG.",
            VpnConnectionState.Failed when string.IsNullOrWhiteSpace(message) => "Не удалось запустить соединение",
            _ => message!
        };

        NotifyCommandState();
    }

    /// <summary>
    /// Raises change events for every computed property at once, whatever actually changed.
    /// </summary>
    private void NotifyCommandState()
    {
        NotifyPropertyChanged(nameof(ConnectCanExecute));
        NotifyPropertyChanged(nameof(DisconnectCanExecute));
        NotifyPropertyChanged(nameof(CanUseMeteorAction));
        NotifyPropertyChanged(nameof(StatusAccentBrush));
        NotifyPropertyChanged(nameof(StatusTintBrush));
        NotifyPropertyChanged(nameof(StatusIndicator));
        NotifyPropertyChanged(nameof(MeteorActionLabel));
        NotifyPropertyChanged(nameof(SubscriptionTitle));
        NotifyPropertyChanged(nameof(SubscriptionExpiry));
        NotifyPropertyChanged(nameof(DevicesSummary));
    }

    /// <summary>
    /// Known plan types match case-insensitively, e.g. "Pro" gives "МЕТЕОРИТ PRO"; any other type
    /// is shown uppercased, and a blank type falls back to VpnAccess.
    /// </summary>
    private static string BuildSubscriptionTitle(SubscriptionSummary subscription)
    {
        if (string.IsNullOrWhiteSpace(subscription.Type))
        {
            return subscription.VpnAccess
                ? "ПОДПИСКА АКТИВНА"
                : "ПОДПИСКА НЕАКТИВНА";
        }

        return subscription.Type.ToLowerInvariant() switch
        {
            "trial" => "ПРОБНЫЙ ПЕРИОД",
            "pro" => "МЕТЕОРИТ PRO",
            "basic" => "БАЗОВЫЙ ПОЛЕТ",
            "paid" => "ПЛАТНЫЙ ПОЛЕТ",
            _ => subscription.Type.ToUpperInvariant()
        };
    }

    /// <summary>
    /// A missing end date is reported from VpnAccess alone.
    /// </summary>
    private static string BuildSubscriptionExpiry(SubscriptionSummary? subscription)
    {
        if (subscription is null)
        {
            return "Не удалось загрузить подписку";
        }

        if (subscription.EndsAt is null)
        {
            return subscription.VpnAccess ? "Доступ активен" : "Доступ отключен";
        }

        var endsAtLocal = subscription.EndsAt.Value.LocalDateTime;
        // Counts whole calendar days in local time and never goes below 0, e.g. an end of tomorrow
        // 01:00 seen at 23:00 today gives 1.
        var daysLeft = Math.Max(0, (endsAtLocal.Date - DateTime.Now.Date).Days);

        // Expiry is decided on the full local timestamp, so an end later today is still upcoming
        // and reads with 0 days.
        if (endsAtLocal <= DateTime.Now)
        {
            return $"Истекла {endsAtLocal:dd.MM.yyyy}";
        }

        return $"Истекает через {daysLeft} дней";
    }
}
