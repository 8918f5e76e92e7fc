/*
 * Record of an authentication outcome: success flag, optional error text, and whether email
 * verification is required.
 */
namespace JalbeRel.Application.Models;

public sealed record AuthResult(
    bool Success,
    string? ErrorMessage = null,
    bool RequiresEmailVerification = false);
