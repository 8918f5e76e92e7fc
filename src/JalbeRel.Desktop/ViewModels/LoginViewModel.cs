/*
 * Drives a combined sign-in and sign-up form. SubmitAsync routes the bound fields to a login or a
 * registration path, depending on IsRegistrationMode. Both paths normalize the email, validate the
 * input and mark the form busy while the use case runs. They then either navigate to the shell
 * route or show the result's message, as info when email verification is pending and otherwise as
 * an error.
 */
using JalbeRel.Application.UseCases;
using JalbeRel.Desktop.Navigation;

namespace JalbeRel.Desktop.ViewModels;

public sealed class LoginViewModel : ViewModelBase
{
    private readonly LoginUseCase _loginUseCase;
    private readonly RegisterUseCase _registerUseCase;
    private readonly INavigationService _navigationService;

    private string _email = string.Empty;
    private string _password = string.Empty;
    private string _confirmPassword = string.Empty;
    private string? _errorMessage;
    private string? _infoMessage;
    private bool _isBusy;
    private bool _isRegistrationMode;

    public LoginViewModel(LoginUseCase loginUseCase, RegisterUseCase registerUseCase, INavigationService navigationService)
    {
        _loginUseCase = loginUseCase;
        _registerUseCase = registerUseCase;
        _navigationService = navigationService;
    }

    public string Email { get => _email; set => SetProperty(ref _email, value); }
    public string Password { get => _password; set => SetProperty(ref _password, value); }
    public string ConfirmPassword { get => _confirmPassword; set => SetProperty(ref _confirmPassword, value); }
    public string? ErrorMessage { get => _errorMessage; private set => SetProperty(ref _errorMessage, value); }
    public string? InfoMessage { get => _infoMessage; private set => SetProperty(ref _infoMessage, value); }
    public bool IsBusy { get => _isBusy; private set => SetProperty(ref _isBusy, value); }
    /// <summary>
    /// Only a real change raises the dependent IsLoginMode and ActionButtonText notifications and
    /// clears both messages, so text from one mode does not carry into the other.
    /// </summary>
    public bool IsRegistrationMode { get => _isRegistrationMode; private set { if (SetProperty(ref _isRegistrationMode, value)) { NotifyPropertyChanged(nameof(IsLoginMode)); NotifyPropertyChanged(nameof(ActionButtonText)); ErrorMessage = null; InfoMessage = null; } } }
    public bool IsLoginMode => !IsRegistrationMode;
    public string ActionButtonText => IsRegistrationMode ? "Создать аккаунт" : "Войти";

    public void SwitchToLogin() => IsRegistrationMode = false;
    public void SwitchToRegistration() => IsRegistrationMode = true;

    public async Task SubmitAsync()
    {
        // Ignores a second submit while a request is in flight; IsBusy is set only after
        // validation passes.
        if (IsBusy)
        {
            return;
        }

        if (IsRegistrationMode)
        {
            await SubmitRegistrationAsync();
            return;
        }

        await SubmitLoginAsync();
    }

    private async Task SubmitRegistrationAsync()
    {
        var email = NormalizeEmail(Email);
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(Password))
        {
            ErrorMessage = "Укажите email и пароль.";
            return;
        }

        // Ordinal comparison, so the passwords must match exactly, case included; neither password
        // is trimmed.
        if (!string.Equals(Password, ConfirmPassword, StringComparison.Ordinal))
        {
            ErrorMessage = "Пароли не совпадают.";
            return;
        }

        IsBusy = true;
        ErrorMessage = null;
        InfoMessage = null;
        // Writes the normalized email back so the field shows what was actually sent.
        Email = email;

        var result = await _registerUseCase.ExecuteAsync(email, Password);
        IsBusy = false;

        if (result.Success)
        {
            _navigationService.NavigateTo(Routes.Shell);
            return;
        }

        if (result.RequiresEmailVerification)
        {
            // Switching mode clears InfoMessage through the setter, so the switch must come before
            // the message is set or the message would be wiped.
            IsRegistrationMode = false;
            ConfirmPassword = string.Empty;
            InfoMessage = result.ErrorMessage ?? "Подтвердите email по ссылке из письма, затем войдите.";
            return;
        }

        ErrorMessage = result.ErrorMessage ?? "Ошибка регистрации.";
    }

    private async Task SubmitLoginAsync()
    {
        var email = NormalizeEmail(Email);
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(Password))
        {
            ErrorMessage = "Укажите email и пароль.";
            return;
        }

        IsBusy = true;
        ErrorMessage = null;
        InfoMessage = null;
        Email = email;

        var result = await _loginUseCase.ExecuteAsync(email, Password);
        IsBusy = false;

        if (result.Success)
        {
            _navigationService.NavigateTo(Routes.Shell);
            return;
        }

        // On login, an unverified email is shown as information rather than an error, and the form
        // stays in login mode.
        if (result.RequiresEmailVerification)
        {
            InfoMessage = result.ErrorMessage ?? "Подтвердите email по ссылке из письма, затем войдите.";
            return;
        }

        ErrorMessage = result.ErrorMessage ?? "Ошибка входа.";
    }

    private static string NormalizeEmail(string email)
    {
        return email.Trim().ToLowerInvariant();
    }
}
