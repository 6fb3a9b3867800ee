/*
 * Status carried in RegisterDeviceResponseDto after a registration attempt.
 */
namespace NorlaDex.Models
{
    public enum RegisterDeviceStatus
    {
        SUCCESS,
        ALREADY_REGISTERED,
        INTERNAL_SERVER_ERROR,
        FORBIDDEN,
        INTERNAL_ERROR
    }
}
