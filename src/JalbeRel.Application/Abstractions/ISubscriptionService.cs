/*
 * Contract for reading the current subscription and activating a trial. Both return a nullable
 * summary that callers must check.
 */
using JalbeRel.Application.Models;

namespace JalbeRel.Application.Abstractions;

public interface ISubscriptionService
{
    Task<SubscriptionSummary?> GetCurrentAsync(CancellationToken cancellationToken = default);
    Task<SubscriptionSummary?> ActivateTrialAsync(CancellationToken cancellationToken = default);
}
