/*
 * Starts a trial subscription, but only after the current device has been registered. The trial
 * request is not sent when registration fails.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;

namespace JalbeRel.Application.UseCases;

public sealed class ActivateTrialUseCase
{
    private readonly RegisterCurrentDeviceUseCase _registerCurrentDeviceUseCase;
    private readonly ISubscriptionService _subscriptionService;

    public ActivateTrialUseCase(
        RegisterCurrentDeviceUseCase registerCurrentDeviceUseCase,
        ISubscriptionService subscriptionService)
    {
        _registerCurrentDeviceUseCase = registerCurrentDeviceUseCase;
        _subscriptionService = subscriptionService;
    }

    public async Task<SubscriptionSummary> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        var registered = await _registerCurrentDeviceUseCase.ExecuteAsync(cancellationToken);
        // A false result from device registration is treated as the device limit having been
        // reached. It surfaces as an exception with a Russian message, not as a
        // SubscriptionSummary.
        if (!registered)
        {
            throw new InvalidOperationException("Достигнут лимит устройств. Освободите слот и повторите попытку.");
        }

        return await _subscriptionService.ActivateTrialAsync(cancellationToken);
    }
}
