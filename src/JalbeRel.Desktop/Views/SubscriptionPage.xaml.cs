/*
 * Resolves its view model from the app's service provider, binds it and forwards button clicks to
 * it. Data reloads on every navigation to the page and on refresh.
 */
using JalbeRel.Desktop.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace JalbeRel.Desktop.Views;

public sealed partial class SubscriptionPage : Page
{
    public SubscriptionViewModel ViewModel { get; }

    public SubscriptionPage()
    {
        InitializeComponent();

        ViewModel = ((App)Microsoft.UI.Xaml.Application.Current).Services.GetRequiredService<SubscriptionViewModel>();

        DataContext = ViewModel;
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        await ViewModel.LoadAsync();
    }

    private async void OpenPaymentButton_OnClick(object sender, RoutedEventArgs e)
    {
        await ViewModel.OpenPaymentAsync();
    }

    private void BackButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Goes back in whichever frame hosts the page, and does nothing when there is no frame or
        // no history.
        if (Frame?.CanGoBack == true)
        {
            Frame.GoBack();
        }
    }

    private async void TrialPlanButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Skips the trial call unless the view model allows it, even when the button can be
        // clicked.
        if (ViewModel.CanActivateTrial)
        {
            await ViewModel.ActivateTrialAsync();
        }
    }

    private async void PremiumPlanButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Opens the same payment flow as the dedicated payment button.
        await ViewModel.OpenPaymentAsync();
    }

    private async void RefreshButton_OnClick(object sender, RoutedEventArgs e)
    {
        await ViewModel.LoadAsync();
    }
}
