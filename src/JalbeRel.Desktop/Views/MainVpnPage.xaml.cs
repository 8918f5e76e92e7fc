/*
 * Backs the main VPN screen with a MainVpnViewModel resolved from the application's services.
 * Navigating to the page refreshes the view model and then starts a timer that polls connection
 * status every five seconds. Navigating away stops the timer. Tab and shortcut buttons navigate
 * the hosting Frame to another page only when it is not already showing that page type.
 */
using Microsoft.Extensions.DependencyInjection;
using JalbeRel.Desktop.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml;

namespace JalbeRel.Desktop.Views;

public sealed partial class MainVpnPage : Page
{
    private readonly DispatcherTimer _statusTimer = new()
    {
        Interval = TimeSpan.FromSeconds(5)
    };

    /// <summary>
    /// Layout height the screen is arranged for; extra window height becomes top padding.
    /// </summary>
    private const double DesignHeight = 812;
    private bool _statusRefreshRunning;

    public MainVpnPage()
    {
        InitializeComponent();

        var services = ((App)Microsoft.UI.Xaml.Application.Current).Services;
        ViewModel = services.GetRequiredService<MainVpnViewModel>();
        DataContext = ViewModel;

        _statusTimer.Tick += StatusTimer_OnTick;
    }

    public MainVpnViewModel ViewModel { get; }

    private void ScreenLayout_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (sender is not Grid screenLayout)
        {
            return;
        }

        // With a height of 1000 the inset is (1000 − 812) / 2 = 94. With a height of 700 the
        // result is negative and is clamped to 0.
        var topInset = Math.Max(0, (e.NewSize.Height - DesignHeight) / 2);
        // Padding is reassigned only for changes above half a pixel, which skips re-layouts caused
        // by sub-pixel differences.
        if (Math.Abs(screenLayout.Padding.Top - topInset) > 0.5)
        {
            screenLayout.Padding = new Thickness(0, topInset, 0, 0);
        }
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        await ViewModel.RefreshAsync();

        // The refresh is awaited, so the page may have been navigated away from by now. Starting
        // the timer only while this page is still the Frame's content keeps it from running after
        // OnNavigatedFrom has stopped it.
        if (ReferenceEquals(Frame?.Content, this))
        {
            _statusTimer.Start();
        }
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        _statusTimer.Stop();
        base.OnNavigatedFrom(e);
    }

    private async void StatusTimer_OnTick(object? sender, object e)
    {
        // Ticks keep arriving while a refresh is awaited; this flag drops them until the running
        // refresh ends, and the finally block clears it even if the refresh throws.
        if (_statusRefreshRunning)
        {
            return;
        }

        _statusRefreshRunning = true;
        try
        {
            await ViewModel.RefreshConnectionStatusAsync();
        }
        finally
        {
            _statusRefreshRunning = false;
        }
    }

    private async void MeteorButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Acts as a toggle: disconnect wins when both are allowed, and nothing happens when
        // neither is.
        if (ViewModel.DisconnectCanExecute)
        {
            await ViewModel.DisconnectAsync();
            return;
        }

        if (ViewModel.ConnectCanExecute)
        {
            await ViewModel.ConnectAsync();
        }
    }

    private async void ConnectButton_OnClick(object sender, RoutedEventArgs e)
    {
        await ViewModel.ConnectAsync();
    }

    private async void DisconnectButton_OnClick(object sender, RoutedEventArgs e)
    {
        await ViewModel.DisconnectAsync();
    }

    private void MainTabButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (Frame?.Content?.GetType() != typeof(MainVpnPage))
        {
            Frame?.Navigate(typeof(MainVpnPage));
        }
    }

    private void DevicesTabButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (Frame?.Content?.GetType() != typeof(DevicesPage))
        {
            Frame?.Navigate(typeof(DevicesPage));
        }
    }

    private void ProfileTabButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (Frame?.Content?.GetType() != typeof(ProfilePage))
        {
            Frame?.Navigate(typeof(ProfilePage));
        }
    }

    private void OpenSubscriptionButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (Frame?.Content?.GetType() != typeof(SubscriptionPage))
        {
            Frame?.Navigate(typeof(SubscriptionPage));
        }
    }

    /// <summary>
    /// Opens the same ProfilePage as the profile tab.
    /// </summary>
    private void SettingsButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (Frame?.Content?.GetType() != typeof(ProfilePage))
        {
            Frame?.Navigate(typeof(ProfilePage));
        }
    }

    private void ProtocolCardButton_OnClick(object sender, RoutedEventArgs e)
    {
    }

    private void DevicesInfoCard_OnClick(object sender, RoutedEventArgs e)
    {
        // Reuses the devices tab's navigation, including its check against navigating to
        // DevicesPage twice.
        DevicesTabButton_OnClick(sender, e);
    }
}
