/*
 * Immutable record of a process run: success flag, exit code, and optional standard output and
 * error text.
 */
namespace JalbeRel.Application.Models;

public sealed record ProcessLaunchResult(
    bool Success,
    int ExitCode,
    string? StandardOutput = null,
    string? StandardError = null);
