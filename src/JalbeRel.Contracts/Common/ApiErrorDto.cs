/*
 * JSON error body: a required message plus an optional code, defaulting to null.
 */
using System.Text.Json.Serialization;

namespace JalbeRel.Contracts.Common;

public sealed record ApiErrorDto(
    [property: JsonPropertyName("message")] string Message,
    [property: JsonPropertyName("code")] string? Code = null);
