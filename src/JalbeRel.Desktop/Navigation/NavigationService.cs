/*
 * Maps route constants to page types and navigates the Frame passed to Initialize. NavigateTo
 * returns false before Initialize has run and for unknown routes.
 */
using JalbeRel.Desktop.Views;
using Microsoft.UI.Xaml.Controls;

namespace JalbeRel.Desktop.Navigation;

public sealed class NavigationService : INavigationService
{
    private Frame? _frame;

    public void Initialize(Frame frame)
    {
        _frame = frame;
    }

    public bool NavigateTo(string route)
    {
        if (_frame is null)
        {
            return false;
        }

        Type? pageType = route switch
        {
            Routes.Splash => typeof(SplashPage),
            Routes.Login => typeof(LoginPage),
            Routes.Shell => typeof(ShellPage),
            _ => null
        };

        // Frame.Navigate's own result is returned, so a refused navigation also reports false.
        return pageType is not null && _frame.Navigate(pageType);
    }
}
