/*
 * Turns a subscription record into card texts, a status brush and button labels for the
 * subscription page. It also drives loading, trial activation and opening the monthly checkout
 * link. Most display properties are computed from the single cached _subscription, so after it
 * changes NotifySubscriptionState must raise their change notifications by hand. LoadAsync asks
 * for a checkout URL only after the subscription fetch succeeded. HTTP failures in either call
 * fall back to an unavailable state or a missing link.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;
using JalbeRel.Application.Models;
using JalbeRel.Application.UseCases;
using System.Net.Http;

namespace JalbeRel.Desktop.ViewModels;

public sealed class SubscriptionViewModel : ViewModelBase
{
    /// <summary>
    /// Created once per process and shared by every instance; TrialStatusBrush picks among them.
    /// </summary>
    private static readonly Brush ActiveStatusBrush = new SolidColorBrush(ColorHelper.FromArgb(255, 29, 209, 161));
    private static readonly Brush AvailableStatusBrush = new SolidColorBrush(ColorHelper.FromArgb(255, 255, 210, 77));
    private static readonly Brush InactiveStatusBrush = new SolidColorBrush(ColorHelper.FromArgb(255, 255, 112, 112));

    private readonly GetSubscriptionUseCase _getSubscriptionUseCase;
    private readonly ActivateTrialUseCase _activateTrialUseCase;
    private readonly GetPaymentCheckoutUrlUseCase _getPaymentCheckoutUrlUseCase;
    private readonly OpenPaymentUseCase _openPaymentUseCase;

    private string? _paymentUrl;
    private string? _actionMessage;
    private bool _isBusy;
    private SubscriptionSummary? _subscription;
    private string _status = "Загрузка";
    private string _summary = string.Empty;

    public SubscriptionViewModel(
        GetSubscriptionUseCase getSubscriptionUseCase,
        ActivateTrialUseCase activateTrialUseCase,
        GetPaymentCheckoutUrlUseCase getPaymentCheckoutUrlUseCase,
        OpenPaymentUseCase openPaymentUseCase)
    {
        _getSubscriptionUseCase = getSubscriptionUseCase;
        _activateTrialUseCase = activateTrialUseCase;
        _getPaymentCheckoutUrlUseCase = getPaymentCheckoutUrlUseCase;
        _openPaymentUseCase = openPaymentUseCase;
    }

    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    public string Summary
    {
        get => _summary;
        private set => SetProperty(ref _summary, value);
    }

    public string? ActionMessage
    {
        get => _actionMessage;
        private set
        {
            // HasActionMessage is derived, so it is notified only when the message actually
            // changes.
            if (SetProperty(ref _actionMessage, value))
            {
                NotifyPropertyChanged(nameof(HasActionMessage));
            }
        }
    }

    public bool HasActionMessage => !string.IsNullOrWhiteSpace(ActionMessage);

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            // CanActivateTrial depends on IsBusy, so bindings on it re-evaluate whenever the busy
            // state flips.
            if (SetProperty(ref _isBusy, value))
            {
                NotifyPropertyChanged(nameof(CanActivateTrial));
            }
        }
    }

    /// <summary>
    /// With no Type the title depends on whether a trial is available; otherwise the type goes
    /// through BuildDisplayName, e.g. "pro" becomes the Pro plan name.
    /// </summary>
    public string TrialPlanTitle =>
        _subscription is not null
            ? (string.IsNullOrWhiteSpace(_subscription.Type)
                ? IsTrialAvailable ? "Пробный период" : "Без активного тарифа"
                : BuildDisplayName(_subscription.Type))
            : "Данные недоступны";

    /// <summary>
    /// Active takes priority over trial availability; a loaded record that is neither shows the
    /// inactive badge.
    /// </summary>
    public string TrialStatusBadge =>
        _subscription is not null
            ? (IsSubscriptionActive
                ? "АКТИВЕН"
                : IsTrialAvailable
                    ? "ДОСТУПЕН"
                    : "НЕАКТИВЕН")
            : "НЕТ ДАННЫХ";

    public Brush TrialStatusBrush
    {
        get
        {
            // With nothing loaded, both IsSubscriptionActive and IsTrialAvailable are false, so
            // the null case falls through to the available brush, not the inactive one.
            return IsSubscriptionActive
                ? ActiveStatusBrush
                : _subscription is not null && !IsTrialAvailable
                    ? InactiveStatusBrush
                    : AvailableStatusBrush;
        }
    }

    public string TrialExpiryText
    {
        get
        {
            if (_subscription is null)
            {
                return "Не удалось загрузить подписку";
            }

            // A missing end date means an untouched trial, an open-ended active plan or no plan at
            // all.
            if (_subscription.EndsAt is null)
            {
                return IsTrialAvailable
                    ? "7 дней после активации"
                    : IsSubscriptionActive
                        ? "Срок действия не указан"
                        : "Нет действующей подписки";
            }

            var endsAt = _subscription.EndsAt.Value;
            // End times at or before now count as expired; later ones show the date and a day
            // count.
            if (endsAt <= DateTimeOffset.Now)
            {
                return $"Срок действия истёк {endsAt.LocalDateTime:dd.MM.yyyy}";
            }

            return $"Доступ до {endsAt.LocalDateTime:dd.MM.yyyy} · осталось {FormatDaysRemaining(endsAt)}";
        }
    }

    public string TrialFeatureText
    {
        get
        {
            return _subscription is null
                ? "Повторите попытку позже"
                : !_subscription.VpnAccess
                    ? IsTrialAvailable
                        ? "Нажмите на карточку, чтобы начать 7 дней"
                        : "Доступ к VPN отключён · требуется продление"
                    : "Максимальная скорость · до 3 устройств";
        }
    }

    public string PremiumPriceText => "199 ₽ / месяц";

    public string PremiumFeatureText => "Безлимитный доступ к 1 серверу";

    /// <summary>
    /// Expired is checked first, so an expired record never shows the manage label even if its
    /// other fields look active.
    /// </summary>
    public string PaymentButtonLabel => IsSubscriptionExpired
        ? "Продлить подписку"
        : IsSubscriptionActive
            ? "Управлять подпиской"
            : "Оформить подписку";

    public string ExpiredPlanDateText
    {
        get
        {
            if (_subscription?.EndsAt is not null)
            {
                return $"Завершилась {_subscription.EndsAt.Value.LocalDateTime:dd.MM.yyyy}";
            }

            return "История предыдущего плана недоступна";
        }
    }

    /// <summary>
    /// Active requires both VpnAccess and a Status of "active" in any letter case; with no record
    /// loaded it is false.
    /// </summary>
    public bool IsSubscriptionActive =>
        _subscription?.VpnAccess == true
        && string.Equals(_subscription?.Status, "active", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Trial availability is inferred from an untouched record: no type, no end date and no VPN
    /// access.
    /// </summary>
    private bool IsTrialAvailable =>
        _subscription is not null
        && string.IsNullOrWhiteSpace(_subscription.Type)
        && _subscription.EndsAt is null
        && !_subscription.VpnAccess;

    public bool CanActivateTrial => !IsBusy && IsTrialAvailable;

    /// <summary>
    /// Needs a non-blank Type, and then either a Status of "expired" (any case) or an end date in
    /// the past while VpnAccess is not true. Example: type "basic", status "active", EndsAt
    /// yesterday and VpnAccess false gives true.
    /// </summary>
    public bool IsSubscriptionExpired =>
        !string.IsNullOrWhiteSpace(_subscription?.Type)
        && (string.Equals(_subscription?.Status, "expired", StringComparison.OrdinalIgnoreCase)
            || (_subscription?.EndsAt is not null && _subscription.EndsAt.Value < DateTimeOffset.Now && _subscription?.VpnAccess != true));

    public string ExpiredHeroTitle => "Подписка завершена";

    public string ExpiredHeroDescription => "Доступ к VPN приостановлен. Продлите подписку, чтобы снова подключиться.";

    public async Task LoadAsync()
    {
        ActionMessage = null;
        try
        {
            // Only HttpRequestException is caught; other exceptions propagate to the caller.
            _subscription = await _getSubscriptionUseCase.ExecuteAsync();
        }
        catch (HttpRequestException)
        {
            _subscription = null;
        }

        if (_subscription is null)
        {
            _paymentUrl = null;
            Status = "Недоступно";
            Summary = "Данные о подписке временно недоступны.";
            NotifySubscriptionState();
            return;
        }

        Status = NormalizeStatus(_subscription.Status);
        Summary = BuildSummary(_subscription);
        try
        {
            _paymentUrl = await _getPaymentCheckoutUrlUseCase.ExecuteAsync("monthly");
        }
        catch (HttpRequestException)
        {
            _paymentUrl = null;
        }

        NotifySubscriptionState();
    }

    public async Task OpenPaymentAsync()
    {
        // A blank or missing link produces a user-facing message instead of calling the opener.
        if (string.IsNullOrWhiteSpace(_paymentUrl))
        {
            ActionMessage = "Ссылка для оплаты пока недоступна. Обновите страницу и повторите попытку.";
            return;
        }

        await _openPaymentUseCase.ExecuteAsync(_paymentUrl);
    }

    public async Task ActivateTrialAsync()
    {
        // Also stops re-entry: a second call made while the first is still awaiting sees IsBusy
        // true and returns.
        if (!CanActivateTrial)
        {
            return;
        }

        IsBusy = true;
        ActionMessage = null;
        try
        {
            _subscription = await _activateTrialUseCase.ExecuteAsync();
            Status = NormalizeStatus(_subscription.Status);
            Summary = BuildSummary(_subscription);
            ActionMessage = "Пробный период на 7 дней активирован.";
        }
        catch (Exception ex)
        {
            // Any failure shows the exception's own message; _subscription keeps its previous
            // value because the assignment never ran.
            ActionMessage = ex.Message;
        }
        finally
        {
            IsBusy = false;
            // Runs on both success and failure, so the card and CanActivateTrial reflect the final
            // state.
            NotifySubscriptionState();
        }
    }

    /// <summary>
    /// Lists each computed property derived from _subscription; a new derived property must be
    /// added here, or the view won't refresh it.
    /// </summary>
    private void NotifySubscriptionState()
    {
        NotifyPropertyChanged(nameof(TrialPlanTitle));
        NotifyPropertyChanged(nameof(TrialStatusBadge));
        NotifyPropertyChanged(nameof(TrialStatusBrush));
        NotifyPropertyChanged(nameof(TrialExpiryText));
        NotifyPropertyChanged(nameof(TrialFeatureText));
        NotifyPropertyChanged(nameof(PremiumPriceText));
        NotifyPropertyChanged(nameof(PremiumFeatureText));
        NotifyPropertyChanged(nameof(PaymentButtonLabel));
        NotifyPropertyChanged(nameof(ExpiredPlanDateText));
        NotifyPropertyChanged(nameof(IsSubscriptionActive));
        NotifyPropertyChanged(nameof(CanActivateTrial));
        NotifyPropertyChanged(nameof(IsSubscriptionExpired));
        NotifyPropertyChanged(nameof(ExpiredHeroTitle));
        NotifyPropertyChanged(nameof(ExpiredHeroDescription));
    }

    private static string NormalizeStatus(string? status)
    {
        if (string.IsNullOrWhiteSpace(status))
        {
            return "Неизвестно";
        }

        // Known statuses are localized regardless of case; unknown ones are shown as received,
        // e.g. "paused" stays "paused".
        return status.ToLowerInvariant() switch
        {
            "active" => "Активна",
            "expired" => "Истекла",
            "inactive" => "Неактивна",
            _ => status
        };
    }

    private static string BuildSummary(SubscriptionSummary subscription)
    {
        // Example: type "trial", VpnAccess true and EndsAt set give the trial name, open access
        // and the local date and time, joined by bullets.
        var type = string.IsNullOrWhiteSpace(subscription.Type) ? "Без тарифа" : BuildDisplayName(subscription.Type);
        var access = subscription.VpnAccess ? "доступ к VPN открыт" : "доступ к VPN закрыт";
        var endsAt = subscription.EndsAt is null
            ? "срок не указан"
            : $"до {subscription.EndsAt.Value.LocalDateTime:dd.MM.yyyy HH:mm}";
        return $"{type} • {access} • {endsAt}";
    }

    private static string BuildDisplayName(string type)
    {
        return type.ToLowerInvariant() switch
        {
            "trial" => "Пробный полёт",
            "pro" => "Метеорит Pro",
            "basic" => "Базовый полёт",
            "paid" => "Платный полёт",
            "none" => "Без активного тарифа",
            _ => type
        };
    }

    private static string FormatDaysRemaining(DateTimeOffset endsAt)
    {
        // Counts calendar days between local dates, clamped at zero, so an end later today reads
        // as less than a day.
        var days = Math.Max(0, (endsAt.LocalDateTime.Date - DateTime.Now.Date).Days);
        if (days == 0)
        {
            return "меньше дня";
        }

        // Russian plural forms: 11 to 14 take the many-form, so 112 gives "дней" even though it
        // ends in 2.
        var lastTwoDigits = days % 100;
        if (lastTwoDigits is >= 11 and <= 14)
        {
            return $"{days} дней";
        }

        // Otherwise the last digit decides: 21 gives "день", 23 gives "дня", 25 gives "дней".
        return (days % 10) switch
        {
            1 => $"{days} день",
            2 or 3 or 4 => $"{days} дня",
            _ => $"{days} дней"
        };
    }
}
