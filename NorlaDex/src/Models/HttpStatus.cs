namespace NorlaDex.Models
{
    /// <summary>
    /// Outcome of a cloud request, as the repository maps HTTP answers.
    /// </summary>
    public enum HttpStatus
    {
        OK,
        SERVER_NOT_AVAILABLE,
        INVALID_LOGIN_OR_PASSWORD,
        INTERNAL_ERROR,
        TIMEOUT,
        CONFLICT,
        INTERNAL_SERVER_ERROR,
        FORBIDDEN
    }
}
