/*
 * Forwards email and password unchanged to the auth service and returns its AuthResult. No input
 * checks happen at this layer.
 */
using JalbeRel.Application.Abstractions;
using JalbeRel.Application.Models;

namespace JalbeRel.Application.UseCases;

public sealed class LoginUseCase
{
    private readonly IAuthService _authService;

    public LoginUseCase(IAuthService authService)
    {
        _authService = authService;
    }

    public Task<AuthResult> ExecuteAsync(string email, string password, CancellationToken cancellationToken = default)
    {
        return _authService.LoginAsync(email, password, cancellationToken);
    }
}
