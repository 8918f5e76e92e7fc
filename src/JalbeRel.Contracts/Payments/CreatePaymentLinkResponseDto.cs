/*
 * Payment-link response carrying checkout and tonconnect URLs, a provider name and a reference,
 * all declared as non-nullable strings.
 */
using System.Text.Json.Serialization;

namespace JalbeRel.Contracts.Payments;

public sealed record CreatePaymentLinkResponseDto(
    [property: JsonPropertyName("checkout_url")]
    string CheckoutUrl,
    [property: JsonPropertyName("tonconnect_url")]
    string TonconnectUrl,
    [property: JsonPropertyName("provider")]
    string Provider,
    [property: JsonPropertyName("reference")]
    string Reference);
