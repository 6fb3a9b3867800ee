/*
 * The kind of enrolment in EnrollRequestDto, sent by name.
 */
namespace NorlaDex.Models.DTO
{
    public enum EnrollType
    {
        FINGERPRINT,
        RFID
    }
}
