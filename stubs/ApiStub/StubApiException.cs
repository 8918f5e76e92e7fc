// Part of the backend API stand-in: an error reply, written as ApiErrorDto {"message","code"}.
namespace JalbeRel.Stubs.Api;

public sealed class StubApiException(int statusCode, string message, string? code = null) : Exception(message)
{
    public int StatusCode { get; } = statusCode;

    public string? Code { get; } = code;
}
