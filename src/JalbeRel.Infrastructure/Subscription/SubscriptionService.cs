/*
 * Fetches subscription data from the API and turns it into summaries, parsing the start and end
 * timestamps leniently.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;
using JalbeRel.Infrastructure.Api;

namespace JalbeRel.Infrastructure.Subscription;

public sealed class SubscriptionService : ISubscriptionService
{
    private readonly ApiClient apiClient;

    public SubscriptionService(ApiClient apiClient)
    {
        this.apiClient = apiClient;
    }

    public async Task<SubscriptionSummary> GetCurrentAsync(CancellationToken cancellationToken = default)
    {
        var response = await this.apiClient.GetSubscriptionAsync(cancellationToken);
        return new SubscriptionSummary(
            Type: response.Type,
            Status: response.Status,
            StartsAt: Parse(response.StartsAt),
            EndsAt: Parse(response.EndsAt),
            VpnAccess: response.VpnAccess);
    }

    public async Task<SubscriptionSummary> ActivateTrialAsync(CancellationToken cancellationToken = default)
    {
        var response = await this.apiClient.ActivateTrialAsync(cancellationToken);
        var subscription = response.Subscription;
        // Trial activation reports VPN access as granted instead of reading it from the response.
        return new SubscriptionSummary(
            Type: subscription.Type,
            Status: subscription.Status,
            StartsAt: Parse(subscription.StartsAt),
            EndsAt: Parse(subscription.EndsAt),
            VpnAccess: true);
    }

    /// <summary>
    /// TryParse fails on null, empty or badly formatted text, so such a timestamp becomes null
    /// rather than throwing; a subscription with no end date gets a null EndsAt.
    /// </summary>
    private static DateTimeOffset? Parse(string? value)
        => DateTimeOffset.TryParse(value, out var result) ? result : null;
}
