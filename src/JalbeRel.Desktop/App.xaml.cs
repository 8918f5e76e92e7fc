/*
 * Builds the service container when the app is constructed, then on launch lets only one instance
 * run per user session through a named mutex, resolving and showing the main window and releasing
 * the mutex when that window closes.
 */
using System;
using System.Threading;
using JalbeRel.Desktop.Composition;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;

namespace JalbeRel.Desktop;

/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : Microsoft.UI.Xaml.Application
{
    private Mutex? _instanceMutex;

    public IServiceProvider Services { get; }

    public App()
    {
        InitializeComponent();
        Services = ServiceRegistration.Build();
    }

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        // Только один экземпляр приложения в пределах сеанса пользователя.
        _instanceMutex = new Mutex(false, "Local\\JalbeRel.Desktop");
        bool acquired;
        try
        {
            // A zero timeout tests ownership without blocking; false means another process in this
            // session already holds the mutex.
            acquired = _instanceMutex.WaitOne(0);
        }
        catch (AbandonedMutexException)
        {
            // An abandoned mutex still grants ownership to this thread, so launch proceeds.
            acquired = true;
        }

        if (!acquired)
        {
            _instanceMutex.Dispose();
            _instanceMutex = null;
            Exit();
            return;
        }

        var window = Services.GetRequiredService<MainWindow>();
        window.Closed += (_, _) =>
        {
            _instanceMutex?.ReleaseMutex();
            _instanceMutex?.Dispose();
            _instanceMutex = null;
        };
        window.Activate();
    }
}
