/*
 * Code-behind for the device list page. It gets its view model from the app's service container
 * and reloads the list each time the page is navigated to. The remove button is enabled only while
 * a device is selected.
 */
using JalbeRel.Application.Models;
using JalbeRel.Desktop.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace JalbeRel.Desktop.Views;

public sealed partial class DevicesPage : Page
{
    public DevicesViewModel ViewModel { get; }

    public DevicesPage()
    {
        InitializeComponent();
        // GetRequiredService throws if DevicesViewModel is not registered in App.Services.
        ViewModel = ((App)Microsoft.UI.Xaml.Application.Current).Services.GetRequiredService<DevicesViewModel>();
        DataContext = ViewModel;
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // This runs on every arrival at the page, including a return through Back, so the list is
        // reloaded each time.
        await ViewModel.LoadAsync();
    }

    private async void RemoveSelectedButton_OnClick(object sender, RoutedEventArgs e)
    {
        // The `as` cast gives null when nothing is selected, and that null is passed straight to
        // RemoveAsync.
        await ViewModel.RemoveAsync(DevicesList.SelectedItem as DeviceSummary);
    }

    private void DevicesList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The null check allows for selection changing before the button field is set.
        if (RemoveSelectedButton is not null)
        {
            RemoveSelectedButton.IsEnabled = DevicesList.SelectedItem is DeviceSummary;
        }
    }

    private void BackButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Frame is null when the page is not hosted in a frame, and Back does nothing when there
        // is no history.
        if (Frame?.CanGoBack == true)
        {
            Frame.GoBack();
        }
    }
}
