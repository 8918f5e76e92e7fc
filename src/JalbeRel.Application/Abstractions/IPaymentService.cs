/*
 * Contract asking for a checkout URL for a plan code. The result is nullable, so callers must
 * handle a missing URL.
 */
namespace JalbeRel.Application.Abstractions;

public interface IPaymentService
{
    Task<string?> CreateCheckoutUrlAsync(string planCode, CancellationToken cancellationToken = default);
}
