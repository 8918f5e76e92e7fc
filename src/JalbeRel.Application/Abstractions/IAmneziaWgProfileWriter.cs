/*
 * Contract that takes an AmneziaWG profile and asynchronously yields a string result.
 */
using JalbeRel.Application.Models;

namespace JalbeRel.Application.Abstractions;

public interface IAmneziaWgProfileWriter
{
    Task<string> WriteAsync(AmneziaWgProfile profile, CancellationToken cancellationToken = default);
}
