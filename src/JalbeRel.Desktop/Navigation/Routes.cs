/*
 * Route names kept as string constants so every caller uses the same spelling.
 */
namespace JalbeRel.Desktop.Navigation;

public static class Routes
{
    public const string Splash = "splash";
    public const string Login = "login";
    public const string Shell = "shell";
}
