/*
 * Result of AuthorizationService.Auth: true with OK on success, otherwise false with the failed
 * request's status.
 */
namespace NorlaDex.Models
{
    public class AuthResult
    {
        public AuthResult(bool isSuccess, HttpStatus status)
        {
            IsSuccess = isSuccess;
            Status = status;
        }

        public bool IsSuccess { get; private set; }
        public HttpStatus Status { get; private set; }
    }
}
