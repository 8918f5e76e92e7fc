using Uno.UI.Hosting;

namespace JalbeRel.Desktop;

/// <summary>
/// Desktop entry point: the X11 host creates App, which opens MainWindow.
/// </summary>
public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        UnoPlatformHostBuilder.Create()
            .App(() => new App())
            .UseX11()
            .Build()
            .Run();
    }
}
