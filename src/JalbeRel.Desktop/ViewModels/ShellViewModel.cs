/*
 * Backs the shell page in three ways: it picks a localized header title and subtitle for the
 * content page being shown, builds a one-line user summary, and forwards logout. LoadAsync
 * registers the current device before it fetches the profile. A registration failure message
 * written into UserSummary therefore survives when the profile is unavailable or fails to load,
 * but a successful profile load replaces it.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.UseCases;
using JalbeRel.Desktop.Views;

namespace JalbeRel.Desktop.ViewModels;

public sealed class ShellViewModel : ViewModelBase
{
    private readonly IUserService _userService;
    private readonly LogoutUseCase _logoutUseCase;
    private readonly RegisterCurrentDeviceUseCase _registerCurrentDeviceUseCase;
    private string _sectionTitle = "Метеорит VPN";
    private string _sectionSubtitle = string.Empty;
    private string _userSummary = string.Empty;

    public ShellViewModel(IUserService userService, LogoutUseCase logoutUseCase, RegisterCurrentDeviceUseCase registerCurrentDeviceUseCase)
    {
        _userService = userService;
        _logoutUseCase = logoutUseCase;
        _registerCurrentDeviceUseCase = registerCurrentDeviceUseCase;
    }

    public string SectionTitle
    {
        get => _sectionTitle;
        private set => SetProperty(ref _sectionTitle, value);
    }

    public string SectionSubtitle
    {
        get => _sectionSubtitle;
        private set => SetProperty(ref _sectionSubtitle, value);
    }

    public string UserSummary
    {
        get => _userSummary;
        private set => SetProperty(ref _userSummary, value);
    }

    /// <summary>
    /// Matches exact types only; any other page, including a subclass of a listed one, gets the
    /// default app title with a generic subtitle.
    /// </summary>
    public void SetSectionForPage(Type pageType)
    {
        if (pageType == typeof(MainVpnPage))
        {
            SectionTitle = "Запуск";
            SectionSubtitle = "Подключение AmneziaWG";
            return;
        }

        if (pageType == typeof(SubscriptionPage))
        {
            SectionTitle = "Подписка";
            SectionSubtitle = "Тариф и управление доступом";
            return;
        }

        if (pageType == typeof(DevicesPage))
        {
            SectionTitle = "Устройства";
            SectionSubtitle = "Текущий флот аккаунта";
            return;
        }

        if (pageType == typeof(ProfilePage))
        {
            SectionTitle = "Профиль";
            SectionSubtitle = "Данные учетной записи";
            return;
        }

        SectionTitle = "Метеорит VPN";
        SectionSubtitle = "Раздел";
    }

    public async Task LoadAsync()
    {
        try
        {
            await _registerCurrentDeviceUseCase.ExecuteAsync();
        }
        catch (Exception)
        {
            UserSummary = "Не удалось зарегистрировать устройство. VPN и часть разделов могут работать нестабильно.";
        }

        try
        {
            var user = await _userService.GetCurrentUserAsync();
            if (user is null)
            {
                // A null user keeps an earlier registration warning if there is one; otherwise it
                // shows a placeholder.
                UserSummary = string.IsNullOrWhiteSpace(UserSummary) ? "Данные пользователя пока недоступны" : UserSummary;
                return;
            }

            // On success the summary is the email plus its verification state, replacing any
            // registration warning set above.
            UserSummary = $"{user.Email} · {(user.EmailVerified ? "email подтвержден" : "email не подтвержден")}";
        }
        catch (Exception)
        {
            // An exception only overwrites an empty summary, so the registration warning takes
            // precedence over the profile error.
            if (string.IsNullOrWhiteSpace(UserSummary))
            {
                UserSummary = "Не удалось загрузить профиль. Проверьте сеть и api.baseUrl.";
            }
        }
    }

    public Task LogoutAsync() => _logoutUseCase.ExecuteAsync();
}
