/*
 * Checks the VPN runtime parts that need no server or tunnel: AmneziaWgTunnelServiceProbe's string
 * helpers for recognising the program's own tunnel service, BundledRuntimeResolver's file checks,
 * and StubVpnRuntime's status and error handling. Files are only created inside a fresh temp
 * folder.
 */
using JalbeRel.Application.Models;
using JalbeRel.Vpn.Runtime;

namespace JalbeRel.Tests;

public sealed class VpnRuntimeTests
{
    [Fact]
    public void Only_a_conf_file_directly_in_the_config_root_named_like_its_service_is_owned()
    {
        var root = Path.Combine(Path.GetTempPath(), "JalbeRel", "vpn");
        var config = Path.Combine(root, "home.conf");

        // A config counts as owned only when it sits directly in root, ends in .conf and its name
        // matches the part of the service name after AmneziaWGTunnel$. Each false case below
        // breaks one of these rules, the last by being a relative path.
        Assert.True(AmneziaWgTunnelServiceProbe.IsOwnedConfigPath("AmneziaWGTunnel$home", config, root));
        Assert.False(AmneziaWgTunnelServiceProbe.IsOwnedConfigPath("AmneziaWGTunnel$other", config, root));
        Assert.False(AmneziaWgTunnelServiceProbe.IsOwnedConfigPath("AmneziaWGTunnel$home", Path.Combine(root, "sub", "home.conf"), root));
        Assert.False(AmneziaWgTunnelServiceProbe.IsOwnedConfigPath("AmneziaWGTunnel$home", Path.Combine(root, "home.txt"), root));
        Assert.False(AmneziaWgTunnelServiceProbe.IsOwnedConfigPath("AmneziaWGTunnel$home", "home.conf", root));
    }

    [Fact]
    public void The_config_path_is_read_from_the_end_of_the_tunnel_service_command_line()
    {
        Assert.Equal(@"C:\ProgramData\JalbeRel\vpn\home.conf",
            AmneziaWgTunnelServiceProbe.ParseConfigPathFromTunnelServiceCommandLine(@"""C:\awg\amneziawg.exe"" /tunnelservice ""C:\ProgramData\JalbeRel\vpn\home.conf"""));
        // The switch matches in any letter case, the path may be unquoted, and trailing spaces are
        // trimmed.
        Assert.Equal(@"C:\vpn\home.conf",
            AmneziaWgTunnelServiceProbe.ParseConfigPathFromTunnelServiceCommandLine(@"C:\awg\amneziawg.exe /TunnelService C:\vpn\home.conf "));
        // A command line without the /tunnelservice switch, or no command line at all, gives null.
        Assert.Null(AmneziaWgTunnelServiceProbe.ParseConfigPathFromTunnelServiceCommandLine(@"C:\awg\amneziawg.exe /managerservice"));
        Assert.Null(AmneziaWgTunnelServiceProbe.ParseConfigPathFromTunnelServiceCommandLine(null));
    }

    [Fact]
    public void Bundled_runtime_readiness_names_the_first_missing_piece()
    {
        // The amd64 folder does not exist yet, so the first check fails on the directory itself.
        // The checks then run in the order directory, amneziawg.exe, wintun.dll, and the empty
        // files show that only presence is tested.
        var root = Path.Combine(StubServer.NewFolder(), "amd64");
        var resolver = new BundledRuntimeResolver(new AmneziaWgRuntimeOptions { BundledRuntimeRoot = root });

        Assert.False(resolver.TryGetReadiness(out var message));
        Assert.StartsWith("Не найден каталог AmneziaWG", message);

        Directory.CreateDirectory(root);
        Assert.False(resolver.TryGetReadiness(out message));
        Assert.StartsWith("Нет amneziawg.exe", message);

        File.WriteAllText(Path.Combine(root, "amneziawg.exe"), string.Empty);
        Assert.False(resolver.TryGetReadiness(out message));
        Assert.StartsWith("Нет wintun.dll", message);

        File.WriteAllText(Path.Combine(root, "wintun.dll"), string.Empty);
        Assert.True(resolver.TryGetReadiness(out message));
        Assert.Null(message);
    }

    [Fact]
    public async Task Stub_runtime_never_connects_and_disconnect_clears_its_error()
    {
        var runtime = new StubVpnRuntime();
        var profile = new AmneziaWgProfile(null, "vpn.example:51820", ["10.8.0.2/32"], [], ["0.0.0.0/0"],
            "private", null, null, "server", null, null, null, null, null, null, null, null, null, null, null, null);

        // A blank private key fails the completeness check with its own message, distinct from the
        // Stub mode message.
        Assert.False(await runtime.ConnectAsync(profile with { PrivateKey = " " }));
        Assert.Equal("AmneziaWG profile is incomplete.", runtime.LastErrorMessage);

        Assert.False(await runtime.ConnectAsync(profile));
        Assert.Equal(VpnRuntimeStatus.Failed, await runtime.GetStatusAsync());
        Assert.StartsWith("Конфиг с backend получен, но режим Stub", runtime.LastErrorMessage);

        // DisconnectAsync resets the status to Disconnected and clears the last error.
        await runtime.DisconnectAsync();
        Assert.Equal(VpnRuntimeStatus.Disconnected, await runtime.GetStatusAsync());
        Assert.Null(runtime.LastErrorMessage);
    }
}
