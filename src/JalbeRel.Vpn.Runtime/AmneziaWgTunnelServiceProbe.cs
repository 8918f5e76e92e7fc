/*
 * Finds the Windows services that belong to this app's tunnels and reports, for each, whether it
 * is running or in any non-stopped state. A service counts only if its name has the tunnel prefix
 * and its registry ImagePath ends in a /tunnelservice argument. That path must also be a .conf
 * file directly inside ConfigRoot whose file name matches the service name. The adapter uses the
 * static helpers to vet a freshly written config and the probe to poll for startup and shutdown.
 */
using System.IO;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace JalbeRel.Vpn.Runtime;

public interface IAmneziaWgTunnelServiceProbe
{
    IReadOnlyList<OwnedTunnelService> GetOwnedServices();

    Task<bool> WaitForRunningAsync(
        string configPath,
        TimeSpan timeout,
        CancellationToken cancellationToken);
}

public sealed record OwnedTunnelService(string ConfigPath, bool IsRunning, bool IsBusy);

public sealed class AmneziaWgTunnelServiceProbe : IAmneziaWgTunnelServiceProbe
{
    public const string TunnelServiceNamePrefix = "AmneziaWGTunnel$";

    /// <summary>
    /// Takes the path after /tunnelservice only when it ends the command line: a quoted path may
    /// contain spaces, an unquoted one may not. E.g. ...amneziawg.exe /tunnelservice
    /// "C:\ProgramData\JalbeRel\vpn\a b.conf" yields the quoted group without the quotes.
    /// </summary>
    private static readonly Regex ConfigArgument = new(
        @"/tunnelservice\s+(?:""(?<quoted>[^""]+)""|(?<plain>\S+))\s*$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant,
        TimeSpan.FromMilliseconds(250));

    public static string ConfigRoot => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "JalbeRel", "vpn");

    /// <summary>
    /// E.g. C:\ProgramData\JalbeRel\vpn\home.conf gives AmneziaWGTunnel$home.
    /// </summary>
    public static string ServiceNameFromConfigPath(string configPath) =>
        TunnelServiceNamePrefix + Path.GetFileNameWithoutExtension(configPath);

    public IReadOnlyList<OwnedTunnelService> GetOwnedServices()
    {
        var result = new List<OwnedTunnelService>();
        // Every service on the machine is enumerated and disposed; only those passing all the
        // ownership checks are kept.
        foreach (var service in ServiceController.GetServices())
        {
            using (service)
            {
                if (!service.ServiceName.StartsWith(
                        TunnelServiceNamePrefix, StringComparison.OrdinalIgnoreCase))
                    continue;
                // The service's command line comes from its registry key; a missing key or value
                // gives null, and the service is skipped.
                using var key = Registry.LocalMachine.OpenSubKey(
                    @"SYSTEM\CurrentControlSet\Services\" + service.ServiceName);
                var configPath = ParseConfigPathFromTunnelServiceCommandLine(
                    key?.GetValue("ImagePath") as string);
                if (configPath is null || !IsOwnedConfigPath(
                        service.ServiceName, configPath, ConfigRoot))
                    continue;
                try
                {
                    // Refresh reads the current state; an InvalidOperationException, for example
                    // from a service removed since enumeration, drops it from the list.
                    service.Refresh();
                    result.Add(new OwnedTunnelService(
                        configPath,
                        service.Status == ServiceControllerStatus.Running,
                        service.Status != ServiceControllerStatus.Stopped));
                }
                catch (InvalidOperationException) { }
            }
        }
        return result;
    }

    public async Task<bool> WaitForRunningAsync(
        string configPath,
        TimeSpan timeout,
        CancellationToken cancellationToken)
    {
        var deadline = DateTime.UtcNow + timeout;
        // A do-while runs at least one check even with a zero timeout; at 250 ms per poll, 25
        // seconds allows about 100 checks.
        do
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (GetOwnedServices().Any(service =>
                    service.IsRunning &&
                    string.Equals(
                        service.ConfigPath, configPath,
                        StringComparison.OrdinalIgnoreCase)))
                return true;
            await Task.Delay(250, cancellationToken).ConfigureAwait(false);
        }
        while (DateTime.UtcNow < deadline);
        return false;
    }

    public static bool IsOwnedConfigPath(
        string serviceName, string configPath, string root)
    {
        try
        {
            var full = Path.GetFullPath(configPath);
            // The raw path must already be fully qualified, so a relative path that GetFullPath
            // would resolve against the current directory is rejected.
            return Path.IsPathFullyQualified(configPath) &&
                   string.Equals(
                       Path.GetExtension(full), ".conf", StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(
                       Path.GetDirectoryName(full),
                       Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar),
                       StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(
                       serviceName,
                       ServiceNameFromConfigPath(full),
                       StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception ex) when (
            ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return false;
        }
    }

    public static string? ParseConfigPathFromTunnelServiceCommandLine(string? commandLine)
    {
        if (string.IsNullOrWhiteSpace(commandLine)) return null;
        var match = ConfigArgument.Match(commandLine);
        if (!match.Success) return null;
        return match.Groups["quoted"].Success
            ? match.Groups["quoted"].Value
            : match.Groups["plain"].Value;
    }
}
