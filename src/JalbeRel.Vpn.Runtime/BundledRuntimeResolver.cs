/*
 * Builds the bundled runtime paths from the options and checks that the files exist. Resolve only
 * combines strings and never touches the disk. TryGetReadiness checks the folder, then the client,
 * then Wintun, and reports only the first one missing as a user message.
 */
using System.IO;

namespace JalbeRel.Vpn.Runtime;

public interface IBundledRuntimeResolver
{
    BundledRuntimePaths Resolve();

    bool TryGetReadiness(out string? userMessage);
}

public sealed class BundledRuntimeResolver : IBundledRuntimeResolver
{
    private AmneziaWgRuntimeOptions options;

    public BundledRuntimeResolver(AmneziaWgRuntimeOptions options) => this.options = options;

    public BundledRuntimePaths Resolve()
    {
        // BundledRuntimeRoot is joined to the application base directory, so a relative default
        // such as runtime\amneziawg-windows\amd64 resolves under the install folder.
        var root = Path.Combine(AppContext.BaseDirectory, options.BundledRuntimeRoot);
        var client = Path.Combine(root, options.ClientExecutableName);
        var wintun = Path.Combine(root, options.WintunLibraryName);
        return new BundledRuntimePaths(root, client, wintun);
    }

    public bool TryGetReadiness(out string? userMessage)
    {
        // Checks run in order and return at the first miss, so a missing folder hides any missing
        // files inside it.
        var paths = Resolve();
        if (!Directory.Exists(paths.RootDirectory))
        {
            userMessage = $"Не найден каталог AmneziaWG: {paths.RootDirectory}. Запустите tools/fetch-amneziawg-runtime.ps1 или скопируйте файлы вручную (см. README в runtime).";
            return false;
        }

        if (!File.Exists(paths.ClientExecutablePath))
        {
            userMessage = $"Нет amneziawg.exe в {paths.RootDirectory}. Скачайте релиз amneziawg-windows-client и положите amneziawg.exe и wintun.dll.";
            return false;
        }

        if (!File.Exists(paths.WintunLibraryPath))
        {
            userMessage = $"Нет wintun.dll рядом с amneziawg.exe в {paths.RootDirectory}.";
            return false;
        }

        userMessage = null;
        return true;
    }
}
