/*
 * Code-behind for the help page. Its buttons open a support chat link or a mail address in the
 * system's default handler, and Back returns to the previous page when there is history.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.System;

namespace JalbeRel.Desktop.Views;

public sealed partial class HelpSupportPage : Page
{
    /// <summary>
    /// Both fixed URIs go to Launcher, and the mailto scheme opens the default mail client.
    /// </summary>
    private const string SupportTelegramUrl = "https://t.me/example_support_channel";
    private const string SupportEmailUrl = "mailto:support@support-desk.example";

    public HelpSupportPage()
    {
        InitializeComponent();
    }

    private void BackButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (Frame?.CanGoBack == true)
        {
            Frame.GoBack();
        }
    }

    private async void TelegramButton_OnClick(object sender, RoutedEventArgs e)
    {
        // The Boolean that LaunchUriAsync returns is ignored, so a launch that fails shows
        // nothing.
        await Launcher.LaunchUriAsync(new Uri(SupportTelegramUrl));
    }

    private async void EmailButton_OnClick(object sender, RoutedEventArgs e)
    {
        await Launcher.LaunchUriAsync(new Uri(SupportEmailUrl));
    }
}
