/*
 * Opens a URL with the operating system's default handler, and ignores blank input and any launch
 * failure.
 */
using System.Diagnostics;
using JalbeRel.Application.Abstractions;

namespace JalbeRel.Infrastructure.System;

public sealed class BrowserService : IBrowserService
{
    public Task OpenAsync(string url, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return Task.CompletedTask;
        }

        try
        {
            // Shell execution hands the URL to its registered handler; the returned Process, which
            // can be null, is disposed at once without waiting for it.
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            })?.Dispose();
        }
        catch
        {
            // Opening the browser is best-effort.
        }

        return Task.CompletedTask;
    }
}
