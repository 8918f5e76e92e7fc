/*
 * Exception with a fixed user-facing message saying the server could not be reached but the
 * session was kept.
 */
namespace JalbeRel.Application.Models;

public sealed class SessionRestoreUnavailableException : Exception
{
    /// <summary>
    /// The message never varies; only the optional inner exception is passed through.
    /// </summary>
    public SessionRestoreUnavailableException(Exception? innerException = null)
        : base("Не удалось связаться с сервером. Сеанс сохранён. Проверьте сеть и повторите попытку.", innerException)
    {
    }
}
