/*
 * Asks the payment service for a checkout URL for a plan. This class only returns the URL;
 * OpenPaymentUseCase is what opens one.
 */
using JalbeRel.Application.Abstractions;

namespace JalbeRel.Application.UseCases;

public sealed class GetPaymentCheckoutUrlUseCase
{
    private readonly IPaymentService _paymentService;

    public GetPaymentCheckoutUrlUseCase(IPaymentService paymentService)
    {
        _paymentService = paymentService;
    }

    /// <summary>
    /// Callers that pass no plan code get the "monthly" plan.
    /// </summary>
    public Task<string> ExecuteAsync(string planCode = "monthly", CancellationToken cancellationToken = default)
    {
        return _paymentService.CreateCheckoutUrlAsync(planCode, cancellationToken);
    }
}
