/*
 * Code-behind for the profile page. It takes its view model, navigation service and logout use
 * case from the app's service container and loads the view model on each arrival. Its buttons move
 * the hosting Frame to other pages. Logout navigates to the login route only if the use case
 * completes; otherwise it shows a dialog and stays.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using JalbeRel.Application.UseCases;
using JalbeRel.Desktop.Navigation;
using JalbeRel.Desktop.ViewModels;

namespace JalbeRel.Desktop.Views;

public sealed partial class ProfilePage : Page
{
    private readonly INavigationService _navigationService;
    private readonly LogoutUseCase _logoutUseCase;

    public ProfileViewModel ViewModel { get; }

    public ProfilePage()
    {
        InitializeComponent();
        var services = ((App)Microsoft.UI.Xaml.Application.Current).Services;
        ViewModel = services.GetRequiredService<ProfileViewModel>();
        _navigationService = services.GetRequiredService<INavigationService>();
        _logoutUseCase = services.GetRequiredService<LogoutUseCase>();
        // Set after the view model is resolved so XAML bindings see the same instance exposed as
        // ViewModel.
        DataContext = ViewModel;
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // The override must return void, so the awaited load runs as async void each time this
        // page is navigated to.
        await ViewModel.LoadAsync();
    }

    private void DevicesButton_OnClick(object sender, RoutedEventArgs e) => Frame?.Navigate(typeof(DevicesPage));

    private void HelpButton_OnClick(object sender, RoutedEventArgs e) => Frame?.Navigate(typeof(HelpSupportPage));

    private void BackButton_OnClick(object sender, RoutedEventArgs e)
    {
        // With no back history, the click does nothing.
        if (Frame?.CanGoBack == true)
        {
            Frame.GoBack();
        }
    }

    private void OpenSubscriptionButton_OnClick(object sender, RoutedEventArgs e) => Frame?.Navigate(typeof(SubscriptionPage));

    private async void LogoutButton_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            await _logoutUseCase.ExecuteAsync();
            // Reached only if ExecuteAsync did not throw.
            _navigationService.NavigateTo(Routes.Login);
        }
        catch
        {
            // Any exception from the use case lands here. XamlRoot must be set for a WinUI
            // ContentDialog to display on this page's window.
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = "Не удалось отключить VPN",
                Content = "Сначала нужно остановить туннель. Подтвердите запрос прав администратора и повторите выход. Сеанс сохранён.",
                CloseButtonText = "Понятно"
            };
            await dialog.ShowAsync();
        }
    }
}
