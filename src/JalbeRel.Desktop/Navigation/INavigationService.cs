/*
 * Navigation contract that is bound to a WinUI Frame through Initialize.
 */
using Microsoft.UI.Xaml.Controls;

namespace JalbeRel.Desktop.Navigation;

public interface INavigationService
{
    void Initialize(Frame frame);
    bool NavigateTo(string route);
}
