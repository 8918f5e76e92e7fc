/*
 * Hosts the signed-in layout: side buttons choose the content of a nested frame, and the view
 * model comes from the app's service provider. Each inner navigation passes the page type to the
 * view model so the selected section follows. Logout signs out before leaving through the
 * app-level navigation service.
 */
using JalbeRel.Desktop.Navigation;
using JalbeRel.Desktop.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace JalbeRel.Desktop.Views;

public sealed partial class ShellPage : Page
{
    private readonly INavigationService _navigationService;

    public ShellViewModel ViewModel { get; }

    public ShellPage()
    {
        InitializeComponent();

        var services = ((App)Microsoft.UI.Xaml.Application.Current).Services;
        _navigationService = services.GetRequiredService<INavigationService>();

        ViewModel = services.GetRequiredService<ShellViewModel>();
        DataContext = ViewModel;

        // Hooked once in the constructor so that every inner navigation, including the first one
        // in OnNavigatedTo, updates the section.
        ShellFrame.Navigated += ShellFrame_OnNavigated;
    }

    private void ShellFrame_OnNavigated(object sender, NavigationEventArgs e)
    {
        ViewModel.SetSectionForPage(e.Content?.GetType());
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // The default page opens only after the view model finishes loading.
        await ViewModel.LoadAsync();
        ShellFrame.Navigate(typeof(MainVpnPage));
    }

    private async void LogoutButton_OnClick(object sender, RoutedEventArgs e)
    {
        await ViewModel.LogoutAsync();
        // Runs only after LogoutAsync completes.
        _navigationService.NavigateTo(Routes.Login);
    }

    private void MainVpnButton_OnClick(object sender, RoutedEventArgs e)
    {
        ShellFrame.Navigate(typeof(MainVpnPage));
    }

    private void SubscriptionButton_OnClick(object sender, RoutedEventArgs e)
    {
        ShellFrame.Navigate(typeof(SubscriptionPage));
    }

    private void DevicesButton_OnClick(object sender, RoutedEventArgs e)
    {
        ShellFrame.Navigate(typeof(DevicesPage));
    }

    private void ProfileButton_OnClick(object sender, RoutedEventArgs e)
    {
        ShellFrame.Navigate(typeof(ProfilePage));
    }
}
