namespace JalbeRel.Vpn.Runtime;

/// <summary>
/// Stub is the default in AmneziaWgRuntimeOptions. Bundled needs the files that
/// BundledRuntimeResolver checks.
/// </summary>
public enum AmneziaWgRuntimeMode
{
    /// <summary>Заглушка без системного драйвера (разработка UI и тесты).</summary>
    Stub,

    /// <summary>Встроенный amneziawg.exe + wintun.dll (amd64), запуск процесса.</summary>
    Bundled,
}
