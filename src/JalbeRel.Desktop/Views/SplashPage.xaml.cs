/*
 * Code-behind for the startup page: it binds a container-resolved view model and runs its
 * bootstrap on arrival and again on retry.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using JalbeRel.Desktop.ViewModels;

namespace JalbeRel.Desktop.Views;

public sealed partial class SplashPage : Page
{
    public SplashViewModel ViewModel { get; }

    public SplashPage()
    {
        InitializeComponent();
        ViewModel = ((App)Microsoft.UI.Xaml.Application.Current).Services.GetRequiredService<SplashViewModel>();
        DataContext = ViewModel;
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Runs each time the page is navigated to.
        await ViewModel.BootstrapAsync();
    }

    /// <summary>
    /// Retry reuses the same bootstrap path as the first arrival.
    /// </summary>
    private async void RetryButton_OnClick(object sender, RoutedEventArgs e) => await ViewModel.BootstrapAsync();
}
