/*
 * Requests a payment link for a plan code and returns a URL to open.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Infrastructure.Api;

namespace JalbeRel.Infrastructure.Payments;

public sealed class PaymentService : IPaymentService
{
    private readonly ApiClient apiClient;

    public PaymentService(ApiClient apiClient)
    {
        this.apiClient = apiClient;
    }

    public async Task<string?> CreateCheckoutUrlAsync(string planCode, CancellationToken cancellationToken = default)
    {
        var response = await this.apiClient.CreatePaymentLinkAsync(planCode, cancellationToken);
        // The TON Connect URL wins when present; otherwise the checkout URL is used, and null
        // comes back when the response or both URLs are null.
        return response?.TonconnectUrl ?? response?.CheckoutUrl;
    }
}
