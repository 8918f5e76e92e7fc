/*
 * Starts an external program and waits for it to exit, returning whether the exit code was zero
 * along with the code and any captured output. Elevated runs go through the shell with the runas
 * verb, which rules out redirection, so their output comes back null. Launch failures become a
 * failed result instead of an exception.
 */
using System.Diagnostics;
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;

namespace JalbeRel.Infrastructure.System;

public sealed class ProcessLauncher : IProcessLauncher
{
    public async Task<ProcessLaunchResult> LaunchAsync(
        string fileName,
        IReadOnlyList<string> arguments,
        bool requireElevation = false,
        CancellationToken cancellationToken = default,
        string? workingDirectory = null)
    {
        // Cancellation before launch throws, because this check sits outside the try.
        cancellationToken.ThrowIfCancellationRequested();

        var startInfo = new ProcessStartInfo
        {
            FileName = fileName,
            UseShellExecute = requireElevation,
            RedirectStandardOutput = !requireElevation,
            RedirectStandardError = !requireElevation,
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden
        };

        if (!string.IsNullOrWhiteSpace(workingDirectory))
        {
            startInfo.WorkingDirectory = workingDirectory;
        }

        if (requireElevation)
        {
            startInfo.Verb = "runas";
        }

        foreach (var argument in arguments)
        {
            // ArgumentList quotes each argument separately, so values with spaces need no manual
            // quoting.
            startInfo.ArgumentList.Add(argument);
        }

        try
        {
            using var process = new Process { StartInfo = startInfo };
            process.Start();

            Task<string>? stdoutTask = null;
            Task<string>? stderrTask = null;
            if (!requireElevation)
            {
                // Both streams are drained while the process runs, so a full pipe buffer cannot
                // stall it before it exits.
                stdoutTask = process.StandardOutput.ReadToEndAsync(cancellationToken);
                stderrTask = process.StandardError.ReadToEndAsync(cancellationToken);
            }

            // An elevated wait ignores the token, so it lasts until the process exits.
            await process.WaitForExitAsync(requireElevation ? CancellationToken.None : cancellationToken);

            var stdout = stdoutTask is null ? null : await stdoutTask;
            var stderr = stderrTask is null ? null : await stderrTask;
            return new ProcessLaunchResult(process.ExitCode == 0, process.ExitCode, stdout, stderr);
        }
        catch (Exception ex)
        {
            // Any exception, including a cancelled read or wait, maps to exit code -1 with the
            // exception message as error text.
            return new ProcessLaunchResult(false, -1, null, ex.Message);
        }
    }
}
