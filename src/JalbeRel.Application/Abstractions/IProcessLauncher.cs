/*
 * Contract for starting an external program with an argument list, optional elevation and an
 * optional working directory, returning a ProcessLaunchResult.
 */
using JalbeRel.Application.Models;

namespace JalbeRel.Application.Abstractions;

public interface IProcessLauncher
{
    /// <summary>
    /// Because workingDirectory follows cancellationToken, callers that set only it must pass it by
    /// name.
    /// </summary>
    Task<ProcessLaunchResult> LaunchAsync(
        string fileName,
        IReadOnlyList<string> arguments,
        bool requireElevation = false,
        CancellationToken cancellationToken = default,
        string? workingDirectory = null);
}
