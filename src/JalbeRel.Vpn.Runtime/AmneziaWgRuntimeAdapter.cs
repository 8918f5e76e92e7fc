/*
 * Runs an AmneziaWG tunnel on Windows by launching a bundled PowerShell management script with
 * elevation, then watching the Windows tunnel services this app owns. ConnectAsync and
 * DisconnectAsync both take the one-slot semaphore, so only one of them runs at a time.
 * GetStatusAsync never waits on it and returns the cached status while either one holds it.
 * Connect writes the profile to a config file, installs the service through the script, then polls
 * the service probe until a service with that config path is running. Every path updates the
 * shared _status and LastErrorMessage, and any failed connect removes leftover owned services.
 */
using System.IO;
using System.Linq;
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;

namespace JalbeRel.Vpn.Runtime;

public sealed class AmneziaWgRuntimeAdapter : IVpnRuntime
{
    private readonly IAmneziaWgProfileWriter _profileWriter;
    private readonly IProcessLauncher _processLauncher;
    private readonly IBundledRuntimeResolver _bundledRuntimeResolver;
    private readonly IAmneziaWgTunnelServiceProbe _services;
    /// <summary>
    /// One-slot lock around Connect and Disconnect; GetStatusAsync only reads CurrentCount and
    /// never acquires it.
    /// </summary>
    private readonly SemaphoreSlim _operation = new(1, 1);
    private VpnRuntimeStatus _status;

    public string? LastErrorMessage { get; private set; }

    public AmneziaWgRuntimeAdapter(
        IAmneziaWgProfileWriter profileWriter,
        IProcessLauncher processLauncher,
        IBundledRuntimeResolver bundledRuntimeResolver,
        AmneziaWgRuntimeOptions options,
        IAmneziaWgTunnelServiceProbe services)
    {
        _profileWriter = profileWriter;
        _processLauncher = processLauncher;
        _bundledRuntimeResolver = bundledRuntimeResolver;
        _services = services;
    }

    public Task<VpnRuntimeStatus> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // CurrentCount is 0 while Connect or Disconnect holds the lock. Probing then could, for
        // example, find the service already stopped mid-disconnect while _status is still
        // Connected, and wrongly flip it to Failed, so the cached value is returned instead.
        if (_operation.CurrentCount == 0)
            return Task.FromResult(_status);
        var services = _services.GetOwnedServices();
        // Running beats busy. A tunnel that drops after being Connected becomes Failed with a
        // message, not Disconnected, so the user sees the drop.
        if (services.Any(service => service.IsRunning))
            _status = VpnRuntimeStatus.Connected;
        else if (services.Any(service => service.IsBusy))
            _status = VpnRuntimeStatus.Connecting;
        else if (_status == VpnRuntimeStatus.Connected)
        {
            // Set only on the transition out of Connected; later polls see Failed and leave both
            // the status and the message alone.
            LastErrorMessage = "Туннель остановлен. Нажмите «Подключить» снова.";
            _status = VpnRuntimeStatus.Failed;
        }
        return Task.FromResult(_status);
    }

    public async Task<bool> ConnectAsync(AmneziaWgProfile profile, CancellationToken cancellationToken = default)
    {
        // If cancelled while waiting here, the exception escapes before the try, so neither
        // cleanup nor Release runs, which matches the slot never being taken.
        await _operation.WaitAsync(cancellationToken);
        try
        {
            // These throws land in the general catch below, which turns them into Failed, sets the
            // message and returns false.
            if (string.IsNullOrWhiteSpace(profile.Endpoint) || string.IsNullOrWhiteSpace(profile.PrivateKey) ||
                string.IsNullOrWhiteSpace(profile.ServerPublicKey))
                throw new InvalidOperationException("Профиль AmneziaWG неполный.");

            // The client and Wintun files are checked before anything is written or the status
            // changes.
            var paths = _bundledRuntimeResolver.Resolve();
            if (!File.Exists(paths.ClientExecutablePath) || !File.Exists(paths.WintunLibraryPath))
                throw new InvalidOperationException(
                    "Не найдены файлы AmneziaWG. Переустановите приложение.");

            _status = VpnRuntimeStatus.Connecting;
            LastErrorMessage = null;
            var configPath = await _profileWriter.WriteAsync(profile, cancellationToken);
            // The service name is derived from configPath itself, so in effect this confirms a
            // fully qualified .conf file directly inside ConfigRoot; e.g. ...\vpn\home.conf passes
            // and maps to AmneziaWGTunnel$home.
            if (!AmneziaWgTunnelServiceProbe.IsOwnedConfigPath(
                    AmneziaWgTunnelServiceProbe.ServiceNameFromConfigPath(configPath),
                    configPath,
                    AmneziaWgTunnelServiceProbe.ConfigRoot))
                throw new InvalidOperationException(
                    "Конфигурация находится вне каталога Метеорита.");

            // An exit code of -1 is reported as a cancelled administrator prompt; any other
            // failure code goes through FormatManagementFailure.
            var install = await ManageAsync("Connect", configPath, cancellationToken);
            if (!install.Success)
                throw new InvalidOperationException(
                    install.ExitCode == -1
                        ? "Запрос прав администратора отменён. Туннель не запущен."
                        : FormatManagementFailure(install.ExitCode));

            // Polls for up to 25 seconds, matching on this config path, so another owned tunnel
            // that is already running does not count as success.
            var started = await _services.WaitForRunningAsync(
                configPath, TimeSpan.FromSeconds(25), cancellationToken);
            if (!started)
                throw new InvalidOperationException(
                    "Служба туннеля не запустилась. Попробуйте подключиться снова.");

            _status = VpnRuntimeStatus.Connected;
            return true;
        }
        catch (OperationCanceledException)
        {
            // Cancellation still removes a half-installed service, but it rethrows instead of
            // reporting Failed.
            await CleanupFailedConnectAsync();
            throw;
        }
        catch (Exception ex)
        {
            // Cleanup runs first because it sets Disconnected. The Failed assignment after it must
            // come last.
            await CleanupFailedConnectAsync();
            LastErrorMessage = ex.Message;
            _status = VpnRuntimeStatus.Failed;
            return false;
        }
        finally
        {
            _operation.Release();
        }
    }

    public async Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        await _operation.WaitAsync(cancellationToken);
        try
        {
            // With no owned services, no elevated script is launched and the status goes straight
            // to Disconnected.
            if (_services.GetOwnedServices().Count > 0)
            {
                var result = await ManageAsync("Disconnect", null, cancellationToken);
                // Success also needs every owned service to be fully Stopped, since IsBusy is true
                // for any other state, Running included.
                if (!result.Success ||
                    _services.GetOwnedServices().Any(service => service.IsBusy))
                {
                    throw new InvalidOperationException(
                        "Не удалось остановить VPN. Подтвердите запрос прав администратора и повторите отключение.");
                }
            }
            LastErrorMessage = null;
            _status = VpnRuntimeStatus.Disconnected;
        }
        catch (Exception ex)
        {
            LastErrorMessage = ex.Message;
            // After a failure the status follows the real services: Connected if one still runs,
            // else Failed; the exception is still rethrown to the caller.
            _status = _services.GetOwnedServices().Any(service => service.IsRunning)
                ? VpnRuntimeStatus.Connected
                : VpnRuntimeStatus.Failed;
            throw;
        }
        finally
        {
            _operation.Release();
        }
    }

    /// <summary>
    /// Throws synchronously, before any Task exists, if the script is missing; every caller runs it
    /// inside a try.
    /// </summary>
    private Task<ProcessLaunchResult> ManageAsync(
        string action,
        string? configPath,
        CancellationToken cancellationToken)
    {
        var paths = _bundledRuntimeResolver.Resolve();
        var script = Path.Combine(paths.RootDirectory, "Manage-ZalvorioTunnel.ps1");
        if (!File.Exists(script))
            throw new InvalidOperationException(
                "Не найден компонент управления туннелем. Переустановите приложение.");
        // Uses the full path to Windows PowerShell under the System folder rather than a PATH
        // lookup.
        var powerShell = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.System),
            "WindowsPowerShell", "v1.0", "powershell.exe");
        var arguments = new List<string>
        {
            "-NoProfile", "-NonInteractive", "-ExecutionPolicy", "Bypass",
            "-File", script,
            "-Action", action,
            "-ClientExecutable", paths.ClientExecutablePath
        };
        // Disconnect passes null, so the script gets only the action and client path, with no
        // -ConfigPath.
        if (configPath is not null) arguments.AddRange(["-ConfigPath", configPath]);
        return _processLauncher.LaunchAsync(
            powerShell, arguments, requireElevation: true, cancellationToken, paths.RootDirectory);
    }

    /// <summary>
    /// Exit codes 10 to 50 map to stage-specific messages; any other code, e.g. 7, gets the generic
    /// message with the code included.
    /// </summary>
    private static string FormatManagementFailure(int code) => code switch
    {
        10 => "Не удалось проверить конфигурацию туннеля (код 10).",
        20 => "Не удалось убрать предыдущую службу туннеля (код 20).",
        30 => "AmneziaWG не смог установить службу туннеля (код 30).",
        40 => "Не удалось задать ручной запуск службы туннеля (код 40).",
        50 => "Служба туннеля не запустилась за отведённое время (код 50).",
        _ => $"Не удалось запустить туннель (код {code}).",
    };

    /// <summary>
    /// Uses CancellationToken.None so cleanup still runs after the caller cancels. It swallows
    /// every error so the original failure is what surfaces. It sets Disconnected, which
    /// ConnectAsync's general catch then replaces with Failed.
    /// </summary>
    private async Task CleanupFailedConnectAsync()
    {
        try
        {
            if (_services.GetOwnedServices().Count > 0)
                await ManageAsync("Disconnect", null, CancellationToken.None);
        }
        catch { }
        _status = VpnRuntimeStatus.Disconnected;
    }
}
