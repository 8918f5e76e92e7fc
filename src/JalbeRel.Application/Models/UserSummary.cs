/*
 * Immutable record of a user's id, email, email-verified flag and optional name.
 */
namespace JalbeRel.Application.Models;

public sealed record UserSummary(long Id, string Email, bool EmailVerified, string? Name);
