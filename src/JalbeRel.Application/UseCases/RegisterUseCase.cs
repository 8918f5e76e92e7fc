/*
 * Forwards email and password unchanged to the auth service's register call and returns its
 * AuthResult. No input checks happen at this layer.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;

namespace JalbeRel.Application.UseCases;

public sealed class RegisterUseCase
{
    private readonly IAuthService _authService;

    public RegisterUseCase(IAuthService authService)
    {
        _authService = authService;
    }

    public Task<AuthResult> ExecuteAsync(string email, string password, CancellationToken cancellationToken = default)
    {
        return _authService.RegisterAsync(email, password, cancellationToken);
    }
}
