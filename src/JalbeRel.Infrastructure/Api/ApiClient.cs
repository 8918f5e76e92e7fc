/*
 * Wraps the backend HTTP API: each public method sends one request to a relative path on the
 * injected HttpClient and turns the response into a DTO, a bool, null or an exception. The methods
 * treat failure differently. Some throw through ReadRequiredAsync, and some return null or false.
 * RefreshAsync and GetMeForSessionRestoreAsync keep rejected credentials apart from transient
 * errors. TryReadErrorAsync supplies the server's error code and message to these paths. The
 * bearer header set by SetBearerToken lives on the shared client, so it applies to every later
 * call until it is changed.
 */
using JalbeRel.Contracts.Auth;
using JalbeRel.Contracts.Common;
using JalbeRel.Contracts.Devices;
using JalbeRel.Contracts.Payments;
using JalbeRel.Contracts.Subscription;
using JalbeRel.Contracts.User;
using JalbeRel.Contracts.Vpn;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace JalbeRel.Infrastructure.Api;

public sealed class ApiClient
{
    /// <summary>
    /// Injected and not disposed here; every path below is relative, so the client needs a
    /// BaseAddress configured elsewhere.
    /// </summary>
    private readonly HttpClient _httpClient;

    /// <summary>
    /// Web defaults give camelCase names on write and case-insensitive matching on read; the same
    /// options serialize request bodies and parse every success and error body.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions = new(JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true
    };

    public ApiClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// Null, empty or whitespace clears the Authorization header; otherwise "Bearer &lt;token&gt;"
    /// goes out on every later request sent through this HttpClient.
    /// </summary>
    public void SetBearerToken(string? token)
    {
        _httpClient.DefaultRequestHeaders.Authorization = string.IsNullOrWhiteSpace(token)
            ? null
            : new AuthenticationHeaderValue("Bearer", token);
    }

    public async Task<LoginResponseDto> LoginAsync(LoginRequestDto request, CancellationToken cancellationToken = default)
    {
        using var response = await _httpClient.PostAsJsonAsync("auth/login", request, _jsonOptions, cancellationToken);
        // A non-success status or a null body throws HttpRequestException, carrying the server's
        // error message when one parses.
        return await ReadRequiredAsync<LoginResponseDto>(response, cancellationToken);
    }

    public async Task<LoginResponseDto> RegisterAsync(RegisterRequestDto request, CancellationToken cancellationToken = default)
    {
        using var response = await _httpClient.PostAsJsonAsync("auth/register", request, _jsonOptions, cancellationToken);
        return await ReadRequiredAsync<LoginResponseDto>(response, cancellationToken);
    }

    /// <summary>
    /// null — сессия недействительна (401/403, refresh-токен отозван или не найден); клиент должен удалить сохранённую сессию.
    /// Исключение — сетевая/транзиентная ошибка.
    /// </summary>
    public async Task<RefreshResponseDto?> RefreshAsync(RefreshRequestDto request, CancellationToken cancellationToken = default)
    {
        using var response = await _httpClient.PostAsJsonAsync("auth/refresh", request, _jsonOptions, cancellationToken);
        // Rejection by status alone means the refresh token is no longer accepted rather than a
        // transport problem, so null is returned without reading the body.
        if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
        {
            return null;
        }

        // A 422 counts as rejection only with the REFRESH_TOKEN_INVALID code, compared ignoring
        // case; any other 422, or an unreadable body, falls through to EnsureSuccessStatusCode and
        // throws.
        if (response.StatusCode == HttpStatusCode.UnprocessableEntity)
        {
            var err = await TryReadErrorAsync(response, cancellationToken);
            if (string.Equals(err?.Code, "REFRESH_TOKEN_INVALID", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
        }

        response.EnsureSuccessStatusCode();
        var body = await response.Content.ReadFromJsonAsync<RefreshResponseDto>(_jsonOptions, cancellationToken);
        // A JSON literal null body yields JsonException, which AuthService handles as a transient
        // failure rather than a lost session.
        return body ?? throw new JsonException("Empty refresh response.");
    }

    /// <summary>GET me.</summary>
    public async Task<MeResponseDto?> GetMeAsync(CancellationToken cancellationToken = default)
    {
        using var response = await _httpClient.GetAsync("me", cancellationToken);
        // Every failure status, including 401, collapses to null here, so callers can't tell a
        // dead session from a server error; GetMeForSessionRestoreAsync keeps that distinction.
        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        return await response.Content.ReadFromJsonAsync<MeResponseDto>(_jsonOptions, cancellationToken);
    }

    /// <summary>
    /// Восстановление сессии: null только при 401/403. Сетевые ошибки и невалидный JSON — исключения;
    /// сбрасывать токены нельзя — иначе глобальный 401 вскоре снова рвёт сессию/очищает хранилище.
    /// </summary>
    public async Task<MeResponseDto?> GetMeForSessionRestoreAsync(CancellationToken cancellationToken = default)
    {
        using var response = await _httpClient.GetAsync("me", cancellationToken);

        if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
        {
            return null;
        }

        // 5xx and other non-auth statuses throw HttpRequestException, so the stored tokens survive
        // a temporary outage.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<MeResponseDto>(_jsonOptions, cancellationToken)
               ?? throw new JsonException("Empty user response.");
    }

    public async Task<SubscriptionResponseDto> GetSubscriptionAsync(CancellationToken cancellationToken = default)
    {
        using var response = await _httpClient.GetAsync("subscription", cancellationToken);
        return await ReadRequiredAsync<SubscriptionResponseDto>(response, cancellationToken);
    }

    public async Task<TrialActivateResponseDto> ActivateTrialAsync(CancellationToken cancellationToken = default)
    {
        using var response = await _httpClient.PostAsync("trial/activate", null, cancellationToken);
        return await ReadRequiredAsync<TrialActivateResponseDto>(response, cancellationToken);
    }

    public async Task<DevicesResponseDto> GetDevicesAsync(CancellationToken cancellationToken = default)
    {
        using var response = await _httpClient.GetAsync("devices", cancellationToken);
        return await ReadRequiredAsync<DevicesResponseDto>(response, cancellationToken);
    }

    public async Task<bool> RegisterDeviceAsync(RegisterDeviceRequestDto request, CancellationToken cancellationToken = default)
    {
        using var response = await _httpClient.PostAsJsonAsync("devices/register", request, _jsonOptions, cancellationToken);
        // The device limit can arrive two ways: as a 422 with the DEVICE_LIMIT_REACHED code, or as
        // a success body with LimitReached set. Both give false, and any other 422 throws through
        // ReadRequiredAsync.
        if (response.StatusCode == HttpStatusCode.UnprocessableEntity)
        {
            var err = await TryReadErrorAsync(response, cancellationToken);
            if (string.Equals(err?.Code, "DEVICE_LIMIT_REACHED", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }

        var registerResult = await ReadRequiredAsync<RegisterDeviceResponseDto>(response, cancellationToken);
        return !registerResult.LimitReached;
    }

    public async Task<bool> RemoveDeviceAsync(long deviceId, CancellationToken cancellationToken = default)
    {
        using var response = await _httpClient.DeleteAsync($"devices/{deviceId}", cancellationToken);
        // Only the status is reported; network errors and timeouts still throw out of DeleteAsync.
        return response.IsSuccessStatusCode;
    }

    public async Task<bool> LogoutAsync(CancellationToken cancellationToken = default)
    {
        using var response = await _httpClient.PostAsync("auth/logout", null, cancellationToken);
        // A failure to send still throws here; AuthService.LogoutAsync swallows it.
        return response.IsSuccessStatusCode;
    }

    public async Task<CreatePaymentLinkResponseDto?> CreatePaymentLinkAsync(string planCode, CancellationToken cancellationToken = default)
    {
        using var response = await _httpClient.PostAsJsonAsync("payments/create-link", new CreatePaymentLinkRequestDto(planCode), _jsonOptions, cancellationToken);
        // Any non-success status returns null without reading the error body, so the cause does
        // not reach the caller.
        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        return await response.Content.ReadFromJsonAsync<CreatePaymentLinkResponseDto>(_jsonOptions, cancellationToken);
    }

    public async Task<(VpnConfigResponseDto? Config, ApiErrorDto? Error, int StatusCode)> GetVpnConfigWithErrorAsync(string deviceUuid, string transport, CancellationToken cancellationToken = default)
    {
        // Both values are percent-escaped so characters such as & or = cannot break the query
        // string.
        var url = $"vpn/config?device_uuid={Uri.EscapeDataString(deviceUuid)}&transport={Uri.EscapeDataString(transport)}";
        using var response = await _httpClient.GetAsync(url, cancellationToken);
        var statusCode = (int)response.StatusCode;
        // On success the error slot is null; the config itself can still be null if the body is
        // the JSON literal null.
        if (response.IsSuccessStatusCode)
        {
            var config = await response.Content.ReadFromJsonAsync<VpnConfigResponseDto>(_jsonOptions, cancellationToken);
            return (config, null, statusCode);
        }

        var error = await TryReadErrorAsync(response, cancellationToken);
        // The error slot is never null on failure. For example, a 503 with an HTML body fails to
        // parse, so the result is a fallback error built from 503 with a null second argument,
        // alongside status 503.
        return (null, error ?? new ApiErrorDto($"Запрос конфигурации VPN завершился с кодом {statusCode}.", null), statusCode);
    }

    /// <summary>
    /// Throws HttpRequestException for a non-success status and also for a success whose body
    /// deserializes to null. Malformed JSON on success escapes as JsonException from
    /// ReadFromJsonAsync. An empty server message passes through as is, because ?? only replaces
    /// null.
    /// </summary>
    private async Task<T> ReadRequiredAsync<T>(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        if (response.IsSuccessStatusCode)
        {
            var payload = await response.Content.ReadFromJsonAsync<T>(_jsonOptions, cancellationToken);
            if (payload is not null)
            {
                return payload;
            }
        }

        var error = await TryReadErrorAsync(response, cancellationToken);
        throw new HttpRequestException(error?.Message ?? $"Request failed with status {(int)response.StatusCode}.");
    }

    private async Task<ApiErrorDto?> TryReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        // Any exception, including non-JSON bodies and cancellation, yields null so callers fall
        // back to their status-based message.
        try
        {
            return await response.Content.ReadFromJsonAsync<ApiErrorDto>(_jsonOptions, cancellationToken);
        }
        catch
        {
            return null;
        }
    }
}
