using JalbeRel.Desktop.Navigation;
using Microsoft.UI.Xaml;

namespace JalbeRel.Desktop;

/// <summary>
/// Hosts the root frame. Navigation works only after the frame is handed to the navigation
/// service, so the window does that before opening the splash page.
/// </summary>
public sealed partial class MainWindow : Window
{
    public MainWindow(INavigationService navigationService)
    {
        InitializeComponent();
        Title = "JalbeRel VPN";
        navigationService.Initialize(RootFrame);
        navigationService.NavigateTo(Routes.Splash);
    }
}
