/*
 * Fills the profile screen from three use cases loaded one after another: profile, then
 * subscription, then devices. Each result becomes a display string. A missing profile resets
 * everything to placeholders. A failed subscription or device load only resets its own part.
 */
using Microsoft.UI.Xaml.Media;
using JalbeRel.Application.Models;
using JalbeRel.Application.UseCases;
using Windows.UI;

namespace JalbeRel.Desktop.ViewModels;

public sealed class ProfileViewModel : ViewModelBase
{
    /// <summary>
    /// Picked by PlanBadgeBrush from the current badge text.
    /// </summary>
    private static readonly Brush ActiveBadgeBrush =
        new SolidColorBrush(Color.FromArgb(255, 29, 209, 161));
    private static readonly Brush InactiveBadgeBrush =
        new SolidColorBrush(Color.FromArgb(255, 255, 112, 112));
    private static readonly Brush UnknownBadgeBrush =
        new SolidColorBrush(Color.FromArgb(255, 255, 210, 77));

    private readonly GetProfileUseCase _getProfileUseCase;
    private readonly GetSubscriptionUseCase _getSubscriptionUseCase;
    private readonly GetDevicesUseCase _getDevicesUseCase;

    /// <summary>
    /// The initial values match the placeholders LoadAsync writes back when no profile is found,
    /// apart from the email text.
    /// </summary>
    private string _email = "Загрузка профиля...";
    private string _pilotLabel = "ПИЛОТ";
    private string _planTitle = "Тариф недоступен";
    private string _planBadge = "НЕТ ДАННЫХ";
    private string _planDetails = "Не удалось загрузить данные о подписке";
    private string _devicesBadge = "0 / 3";

    public ProfileViewModel(
        GetProfileUseCase getProfileUseCase,
        GetSubscriptionUseCase getSubscriptionUseCase,
        GetDevicesUseCase getDevicesUseCase)
    {
        _getProfileUseCase = getProfileUseCase;
        _getSubscriptionUseCase = getSubscriptionUseCase;
        _getDevicesUseCase = getDevicesUseCase;
    }

    public string Email
    {
        get => _email;
        private set => SetProperty(ref _email, value);
    }

    public string PilotLabel
    {
        get => _pilotLabel;
        private set => SetProperty(ref _pilotLabel, value);
    }

    public string PlanTitle
    {
        get => _planTitle;
        private set => SetProperty(ref _planTitle, value);
    }

    public string PlanBadge
    {
        get => _planBadge;
        private set
        {
            // The brush is derived from the badge, so its change event is raised only when the
            // badge value really changed.
            if (SetProperty(ref _planBadge, value))
            {
                NotifyPropertyChanged(nameof(PlanBadgeBrush));
            }
        }
    }

    /// <summary>
    /// Relies on the exact badge strings produced by BuildSubscriptionInfo; "НЕТ ДАННЫХ" and any
    /// other text get the unknown brush.
    /// </summary>
    public Brush PlanBadgeBrush => PlanBadge switch
    {
        "АКТИВЕН" => ActiveBadgeBrush,
        "НЕАКТИВЕН" => InactiveBadgeBrush,
        _ => UnknownBadgeBrush
    };

    public string PlanDetails
    {
        get => _planDetails;
        private set => SetProperty(ref _planDetails, value);
    }

    public string DevicesBadge
    {
        get => _devicesBadge;
        private set => SetProperty(ref _devicesBadge, value);
    }

    public async Task LoadAsync()
    {
        // Not inside a try, so an exception from the profile load reaches the caller and leaves
        // the previous values in place.
        var profile = await _getProfileUseCase.ExecuteAsync();
        if (profile is null)
        {
            Email = "Пользователь не найден";
            PilotLabel = "ПИЛОТ";
            PlanTitle = "Тариф недоступен";
            PlanBadge = "НЕТ ДАННЫХ";
            PlanDetails = "Не удалось загрузить данные о подписке";
            DevicesBadge = "0 / 3";
            return;
        }

        Email = profile.Email;
        PilotLabel = $"ПИЛОТ #{profile.Id}";

        // A failure here resets only the plan fields; the device badge is still loaded below.
        try
        {
            var subscription = await _getSubscriptionUseCase.ExecuteAsync();
            var info = BuildSubscriptionInfo(subscription);
            PlanTitle = info.Title;
            PlanBadge = info.Badge;
            PlanDetails = info.Details;
        }
        catch
        {
            PlanTitle = "Тариф недоступен";
            PlanBadge = "НЕТ ДАННЫХ";
            PlanDetails = "Не удалось загрузить данные о подписке";
        }

        try
        {
            var devices = await _getDevicesUseCase.ExecuteAsync();
            var activeCount = devices.Count(device => device.IsActive);
            // Active devices are clamped to 0..3, e.g. 4 active show "3 / 3".
            DevicesBadge = $"{Math.Clamp(activeCount, 0, 3)} / 3";
        }
        catch
        {
            DevicesBadge = "0 / 3";
        }
    }

    /// <summary>
    /// Returns title, badge and details together so the three plan fields always come from the same
    /// subscription result.
    /// </summary>
    private static (string Title, string Badge, string Details) BuildSubscriptionInfo(SubscriptionSummary? subscription)
    {
        if (subscription is null)
        {
            return ("Тариф недоступен", "НЕТ ДАННЫХ", "Не удалось загрузить данные о подписке");
        }

        // Known types match case-insensitively; an unknown type is kept as written.
        var title = string.IsNullOrWhiteSpace(subscription.Type)
            ? "Без активного тарифа"
            : subscription.Type.ToLowerInvariant() switch
            {
                "trial" => "Пробный полёт",
                "pro" => "Метеорит Pro",
                "basic" => "Базовый полёт",
                "paid" => "Платный полёт",
                _ => subscription.Type
            };

        // Active needs both VpnAccess and a status of "active" in any letter case; access with any
        // other status counts as inactive.
        var isActive = subscription.VpnAccess && string.Equals(subscription.Status, "active", StringComparison.OrdinalIgnoreCase);
        var badge = isActive ? "АКТИВЕН" : "НЕАКТИВЕН";

        // Null end dates split on isActive; a set date compares its full local time with now, so
        // an end later today still reads "Доступ до".
        var details = subscription.EndsAt switch
        {
            null when isActive => "Доступ активен, срок не указан",
            null => "Доступ неактивен",
            DateTimeOffset endsAt when endsAt.LocalDateTime <= DateTime.Now => $"Срок истёк {endsAt.LocalDateTime:dd.MM.yyyy}",
            DateTimeOffset endsAt => $"Доступ до {endsAt.LocalDateTime:dd.MM.yyyy}"
        };

        return (title, badge, details);
    }
}
