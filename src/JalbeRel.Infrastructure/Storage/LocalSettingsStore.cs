/*
 * Persists string settings as one indented JSON object in settings.json under a root folder, which
 * by default is inside the user's local application data. Every read loads the whole file again,
 * and every write loads, changes and rewrites it. Two semaphores cooperate: one keeps file reads
 * and writes from overlapping, and the other keeps each read-modify-write whole so that concurrent
 * writers do not lose each other's keys.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace JalbeRel.Infrastructure.Storage;

public sealed class LocalSettingsStore
{
    private readonly string _settingsPath;
    /// <summary>
    /// Held only inside LoadAsync and SaveAsync, so no read opens the file while it is being
    /// rewritten.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1, 1);
    /// <summary>
    /// Taken by SetStringAsync and RemoveAsync for their whole load-change-save sequence; readers
    /// never take it.
    /// </summary>
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    public LocalSettingsStore()
        : this(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "JalbeRel"))
    {
    }

    public LocalSettingsStore(string root)
    {
        // Creating the folder up front lets SaveAsync create the file without checking for its
        // directory.
        Directory.CreateDirectory(root);
        _settingsPath = Path.Combine(root, "settings.json");
    }

    public async Task<string?> GetStringAsync(string key, CancellationToken cancellationToken = default)
    {
        // An absent key leaves value null, so callers get null for a setting that was never
        // stored.
        var values = await LoadAsync(cancellationToken);
        values.TryGetValue(key, out var value);
        return value;
    }

    /// <summary>
    /// Writers hold the write lock from load to save, so a concurrent writer loads the map only
    /// after the other's key is saved.
    /// </summary>
    public async Task SetStringAsync(string key, string value, CancellationToken cancellationToken = default)
    {
        await _writeLock.WaitAsync(cancellationToken);
        try
        {
            var values = await LoadAsync(cancellationToken);
            values[key] = value;
            await SaveAsync(values, cancellationToken);
        }
        finally
        {
            _writeLock.Release();
        }
    }

    public async Task RemoveAsync(string key, CancellationToken cancellationToken = default)
    {
        await _writeLock.WaitAsync(cancellationToken);
        try
        {
            var values = await LoadAsync(cancellationToken);
            // Removing a key that is not present skips the save, so the file is not rewritten.
            if (values.Remove(key))
            {
                await SaveAsync(values, cancellationToken);
            }
        }
        finally
        {
            _writeLock.Release();
        }
    }

    private async Task<Dictionary<string, string>> LoadAsync(CancellationToken cancellationToken)
    {
        await _lock.WaitAsync(cancellationToken);
        try
        {
            if (!File.Exists(_settingsPath))
            {
                // No file yet means no settings; the first save creates it.
                return new Dictionary<string, string>(StringComparer.Ordinal);
            }

            await using var stream = File.OpenRead(_settingsPath);
            var result = await JsonSerializer.DeserializeAsync<Dictionary<string, string>>(stream, JsonOptions, cancellationToken);
            // A file holding the JSON literal null deserializes to null and is treated as empty.
            return result ?? new Dictionary<string, string>(StringComparer.Ordinal);
        }
        finally
        {
            _lock.Release();
        }
    }

    private async Task SaveAsync(Dictionary<string, string> values, CancellationToken cancellationToken)
    {
        await _lock.WaitAsync(cancellationToken);
        try
        {
            // File.Create truncates an existing file, so the whole map is written out each time.
            await using var stream = File.Create(_settingsPath);
            await JsonSerializer.SerializeAsync(stream, values, JsonOptions, cancellationToken);
        }
        finally
        {
            _lock.Release();
        }
    }
}
