/*
 * Settings: Stub or Bundled mode (Stub by default), the runtime folder relative to the app
 * directory, its file names, and an MTU.
 */
namespace JalbeRel.Vpn.Runtime;

public sealed class AmneziaWgRuntimeOptions
{
    public AmneziaWgRuntimeMode Mode { get; set; } = AmneziaWgRuntimeMode.Stub;

    public string BundledRuntimeRoot { get; set; } = "runtime\\amneziawg-windows\\amd64";

    public string ClientExecutableName { get; set; } = "amneziawg.exe";

    public string WintunLibraryName { get; set; } = "wintun.dll";

    public int? Mtu { get; set; } = 1280;
}
