/*
 * Contract for opening a URL through an asynchronous, cancellable call.
 */
namespace JalbeRel.Application.Abstractions;

public interface IBrowserService
{
    Task OpenAsync(string url, CancellationToken cancellationToken = default);
}
