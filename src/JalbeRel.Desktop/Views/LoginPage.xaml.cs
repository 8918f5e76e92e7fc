/*
 * Backs the sign-in and registration page. The constructor resolves LoginViewModel from the
 * application's service provider and sets it as DataContext. Password edits flow one way from the
 * controls into the view model, through a masked PasswordBox and a plain TextBox that mirror each
 * other, only one of them visible at a time. After a submit or mode switch, the page copies state
 * back from the view model and restyles the two mode tabs.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using JalbeRel.Desktop.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Input;

namespace JalbeRel.Desktop.Views;

public sealed partial class LoginPage : Page
{
    /// <summary>
    /// True while the plain TextBox is shown instead of the masked PasswordBox; starts false, so
    /// the page opens masked.
    /// </summary>
    private bool _isPasswordRevealed;
    /// <summary>
    /// Set only while a handler writes the entered password into the other field, so a change event
    /// raised during that write does not copy it back again.
    /// </summary>
    private bool _isSyncingPasswordFields;

    public LoginPage()
    {
        InitializeComponent();

        var services = ((App)Microsoft.UI.Xaml.Application.Current).Services;
        ViewModel = services.GetRequiredService<LoginViewModel>();
        DataContext = ViewModel;
        ApplyModeVisualState();
        ApplyPasswordVisibilityState();
    }

    public LoginViewModel ViewModel { get; }

    private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        // The view model is updated before the guard check, so edits typed by the user and
        // mirrored edits both reach ViewModel.Password.
        ViewModel.Password = PasswordBox.Password;

        if (_isSyncingPasswordFields)
        {
            return;
        }

        _isSyncingPasswordFields = true;
        PasswordTextBox.Text = PasswordBox.Password;
        _isSyncingPasswordFields = false;
    }

    private void PasswordTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        // Same ordering and guard as the PasswordBox handler, in the opposite direction.
        ViewModel.Password = PasswordTextBox.Text;

        if (_isSyncingPasswordFields)
        {
            return;
        }

        _isSyncingPasswordFields = true;
        PasswordBox.Password = PasswordTextBox.Text;
        _isSyncingPasswordFields = false;
    }

    private async void LoginButton_OnClick(object sender, RoutedEventArgs e)
    {
        await ViewModel.SubmitAsync();
        // The confirm box only pushes into the view model, so after submit its displayed value is
        // reloaded from whatever ConfirmPassword the view model now holds.
        ConfirmPasswordBox.Password = ViewModel.ConfirmPassword;
        // Restyles the tabs so they match the mode the view model is in once submit has finished.
        ApplyModeVisualState();
    }

    private async void LoginButton_OnTapped(object sender, TappedRoutedEventArgs e)
    {
        await ViewModel.SubmitAsync();
        ConfirmPasswordBox.Password = ViewModel.ConfirmPassword;
        ApplyModeVisualState();
    }

    private void SwitchToLoginButton_OnClick(object sender, RoutedEventArgs e)
    {
        ViewModel.SwitchToLogin();
        // Login mode has no confirm field, so its box is emptied when switching.
        ConfirmPasswordBox.Password = string.Empty;
        ApplyModeVisualState();
    }

    private void SwitchToLoginButton_OnTapped(object sender, TappedRoutedEventArgs e)
    {
        ViewModel.SwitchToLogin();
        ConfirmPasswordBox.Password = string.Empty;
        ApplyModeVisualState();
    }

    private void SwitchToRegistrationButton_OnClick(object sender, RoutedEventArgs e)
    {
        ViewModel.SwitchToRegistration();
        ApplyModeVisualState();
    }

    private void SwitchToRegistrationButton_OnTapped(object sender, TappedRoutedEventArgs e)
    {
        ViewModel.SwitchToRegistration();
        ApplyModeVisualState();
    }

    private void ConfirmPasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        ViewModel.ConfirmPassword = ConfirmPasswordBox.Password;
    }

    private void PasswordRevealToggle_OnTapped(object sender, TappedRoutedEventArgs e)
    {
        _isPasswordRevealed = !_isPasswordRevealed;
        ApplyPasswordVisibilityState();
    }

    /// <summary>
    /// New brushes are created on each call. Each tab is highlighted from its own flag, IsLoginMode
    /// or IsRegistrationMode, so the styling follows whichever flags the view model reports.
    /// </summary>
    private void ApplyModeVisualState()
    {
        var selectedBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 29, 63, 109));
        var transparentBrush = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        var selectedTextBrush = new SolidColorBrush(Microsoft.UI.Colors.White);
        var unselectedTextBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 167, 195));

        LoginModeButton.Background = ViewModel.IsLoginMode ? selectedBrush : transparentBrush;
        RegistrationModeButton.Background = ViewModel.IsRegistrationMode ? selectedBrush : transparentBrush;
        LoginModeText.Foreground = ViewModel.IsLoginMode ? selectedTextBrush : unselectedTextBrush;
        RegistrationModeText.Foreground = ViewModel.IsRegistrationMode ? selectedTextBrush : unselectedTextBrush;
    }

    private void ApplyPasswordVisibilityState()
    {
        PasswordBox.Visibility = _isPasswordRevealed
            ? Visibility.Collapsed
            : Visibility.Visible;
        PasswordTextBox.Visibility = _isPasswordRevealed
            ? Visibility.Visible
            : Visibility.Collapsed;
        PasswordHiddenIcon.Visibility = _isPasswordRevealed
            ? Visibility.Collapsed
            : Visibility.Visible;
        PasswordVisibleIcon.Visibility = _isPasswordRevealed
            ? Visibility.Visible
            : Visibility.Collapsed;

        // The control that becomes visible is loaded from ViewModel.Password, so toggling shows
        // the current value even if only the other control was edited.
        if (_isPasswordRevealed)
        {
            PasswordTextBox.Text = ViewModel.Password;
            return;
        }

        PasswordBox.Password = ViewModel.Password;
    }
}
