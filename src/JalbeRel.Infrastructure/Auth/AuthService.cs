/*
 * Registers users, signs them in, and restores and ends sessions by combining ApiClient calls with
 * token persistence through ISessionManager. After a successful auth response the tokens are saved
 * first and then installed as the client's bearer header, which keeps storage and the in-memory
 * header in step. Register and login turn server and timeout failures into user-facing AuthResult
 * messages. TryRefreshAsync instead wraps transient failures in
 * SessionRestoreUnavailableException, so callers can tell them from a rejected session, which
 * returns false.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;
using JalbeRel.Contracts.Auth;
using JalbeRel.Infrastructure.Api;
using System.Net.Http;
using System.Text.Json;

namespace JalbeRel.Infrastructure.Auth;

public sealed class AuthService : IAuthService
{
    private readonly ApiClient _apiClient;
    private readonly ISessionManager _sessionManager;

    public AuthService(ApiClient apiClient, ISessionManager sessionManager)
    {
        _apiClient = apiClient;
        _sessionManager = sessionManager;
    }

    public async Task<AuthResult> RegisterAsync(string email, string password, CancellationToken cancellationToken = default)
    {
        // Blank input is rejected locally before any network call, with the third AuthResult
        // argument false.
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
        {
            return new AuthResult(false, "Email и пароль обязательны.", false);
        }

        try
        {
            var response = await _apiClient.RegisterAsync(new RegisterRequestDto(email, password), cancellationToken);
            // Tokens are stored and the bearer set even when the email check below fails, so a
            // session exists while the result reports failure; the third argument is true only in
            // that case.
            await _sessionManager.SaveTokensAsync(response.AccessToken, response.RefreshToken, cancellationToken);
            _apiClient.SetBearerToken(response.AccessToken);

            // A missing User counts as unverified, since the comparison is against true.
            if (response.User?.EmailVerified != true)
            {
                return new AuthResult(false, "Аккаунт создан. Подтвердите email по ссылке из письма, затем войдите.", true);
            }

            return new AuthResult(true, null, false);
        }
        catch (HttpRequestException ex)
        {
            return new AuthResult(false, MapRegisterErrorMessage(ex.Message), false);
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            return new AuthResult(false, "Сервер не ответил вовремя. Проверьте соединение и повторите попытку.", false);
        }
    }

    public async Task<AuthResult> LoginAsync(string email, string password, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
        {
            return new AuthResult(false, "Email и пароль обязательны.", false);
        }

        try
        {
            var response = await _apiClient.LoginAsync(new LoginRequestDto(email, password), cancellationToken);
            await _sessionManager.SaveTokensAsync(response.AccessToken, response.RefreshToken, cancellationToken);
            _apiClient.SetBearerToken(response.AccessToken);

            if (response.User?.EmailVerified != true)
            {
                return new AuthResult(false, "Подтвердите email по ссылке из письма, затем войдите.", true);
            }

            return new AuthResult(true, null, false);
        }
        catch (HttpRequestException ex)
        {
            return new AuthResult(false, MapLoginErrorMessage(ex.Message), false);
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            return new AuthResult(false, "Сервер не ответил вовремя. Проверьте соединение и повторите попытку.", false);
        }
    }

    public async Task<bool> TryRefreshAsync(CancellationToken cancellationToken = default)
    {
        var session = await _sessionManager.GetSessionAsync(cancellationToken);
        // With no refresh token there is nothing to restore, so false is returned without touching
        // storage or the header.
        if (string.IsNullOrWhiteSpace(session.RefreshToken))
        {
            return false;
        }

        // The previous access token, if present, rides along on the refresh request.
        if (!string.IsNullOrWhiteSpace(session.AccessToken))
        {
            _apiClient.SetBearerToken(session.AccessToken);
        }

        try
        {
            var response = await _apiClient.RefreshAsync(new RefreshRequestDto(session.RefreshToken), cancellationToken);
            // Null means the server rejected the refresh token, so both the stored session and the
            // header are dropped; no other outcome clears them.
            if (response is null)
            {
                await _sessionManager.ClearSessionAsync(cancellationToken);
                _apiClient.SetBearerToken(null);
                return false;
            }

            // Blank tokens in a success body are routed into the JsonException handler, so they
            // count as transient and nothing stored is overwritten.
            if (string.IsNullOrWhiteSpace(response.AccessToken) || string.IsNullOrWhiteSpace(response.RefreshToken))
            {
                throw new JsonException("Incomplete refresh response.");
            }

            await _sessionManager.SaveTokensAsync(response.AccessToken, response.RefreshToken, cancellationToken);
            _apiClient.SetBearerToken(response.AccessToken);

            // Unverified status in the refresh body is rechecked through GET me. A 401/403 there
            // or a still-unverified user returns false, but the new tokens stay saved.
            if (response.User?.EmailVerified != true)
            {
                var userResponse = await _apiClient.GetMeForSessionRestoreAsync(cancellationToken);
                if (userResponse?.EmailVerified != true)
                {
                    return false;
                }
            }

            return true;
        }
        catch (HttpRequestException ex)
        {
            // Transient failures, including EnsureSuccessStatusCode errors and empty or malformed
            // bodies, all surface as SessionRestoreUnavailableException.
            throw new SessionRestoreUnavailableException(ex);
        }
        catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
        {
            throw new SessionRestoreUnavailableException(ex);
        }
        catch (JsonException ex)
        {
            throw new SessionRestoreUnavailableException(ex);
        }
    }

    public async Task LogoutAsync(CancellationToken cancellationToken = default)
    {
        // Server logout is best effort: any exception is ignored so local sign-out always runs,
        // and only ClearSessionAsync below can still throw.
        try
        {
            await _apiClient.LogoutAsync(cancellationToken);
        }
        catch
        {
        }

        _apiClient.SetBearerToken(null);
        await _sessionManager.ClearSessionAsync(cancellationToken);
    }

    private static string MapLoginErrorMessage(string? message)
    {
        // Reached when the server sends an error whose message is empty or whitespace, since
        // ReadRequiredAsync passes such a message through unchanged.
        if (string.IsNullOrWhiteSpace(message))
        {
            return "Не удалось выполнить вход. Проверьте сеть и адрес API в appsettings.json.";
        }

        // Matching is by substring, ignoring case, on the server or fallback text; anything
        // unmatched is shown verbatim, such as "Request failed with status 500.".
        if (message.Contains("Invalid credentials", StringComparison.OrdinalIgnoreCase))
        {
            return "Неверный email или пароль. Если вход с этими данными работает в Android, проверьте, что в appsettings.json тот же api.baseUrl.";
        }

        if (message.Contains("Email address is not verified", StringComparison.OrdinalIgnoreCase))
        {
            return "Подтвердите email по письму от сервиса, затем попробуйте войти снова.";
        }

        return message;
    }

    private static string MapRegisterErrorMessage(string? message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return "Не удалось создать аккаунт. Проверьте сеть и адрес API в appsettings.json.";
        }

        // Any message containing "already exists" maps to the duplicate-email text.
        if (message.Contains("already exists", StringComparison.OrdinalIgnoreCase))
        {
            return "Пользователь с таким email уже существует.";
        }

        return message;
    }
}
