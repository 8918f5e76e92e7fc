/*
 * Thin pass-through that returns the current subscription summary straight from the subscription
 * service. It does not register the device or activate anything, unlike ActivateTrialUseCase.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;

namespace JalbeRel.Application.UseCases;

public sealed class GetSubscriptionUseCase
{
    private readonly ISubscriptionService _subscriptionService;

    public GetSubscriptionUseCase(ISubscriptionService subscriptionService)
    {
        _subscriptionService = subscriptionService;
    }

    public Task<SubscriptionSummary> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        return _subscriptionService.GetCurrentAsync(cancellationToken);
    }
}
