/*
 * Trial activation reply: the resulting subscription, wrapped under "subscription".
 */
using System.Text.Json.Serialization;

namespace JalbeRel.Contracts.Subscription;

public sealed record TrialActivateResponseDto(
    [property: JsonPropertyName("subscription")] SubscriptionResponseDto Subscription);
