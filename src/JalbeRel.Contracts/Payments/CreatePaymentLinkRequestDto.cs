/*
 * Body of a payment-link request: the chosen plan under "plan_code".
 */
using System.Text.Json.Serialization;

namespace JalbeRel.Contracts.Payments;

public sealed record CreatePaymentLinkRequestDto(
    [property: JsonPropertyName("plan_code")] string PlanCode);
