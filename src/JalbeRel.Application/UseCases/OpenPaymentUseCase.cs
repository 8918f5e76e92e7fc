/*
 * Opens a URL, such as a payment checkout link, through the browser service. The URL is passed on
 * without checks.
 */
using JalbeRel.Application.Abstractions;

namespace JalbeRel.Application.UseCases;

public sealed class OpenPaymentUseCase
{
    private readonly IBrowserService _browserService;

    public OpenPaymentUseCase(IBrowserService browserService)
    {
        _browserService = browserService;
    }

    public Task ExecuteAsync(string url, CancellationToken cancellationToken = default)
    {
        return _browserService.OpenAsync(url, cancellationToken);
    }
}
