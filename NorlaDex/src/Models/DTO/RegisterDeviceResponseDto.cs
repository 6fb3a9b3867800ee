using System;

namespace NorlaDex.Models.DTO
{
    /// <summary>
    /// The cloud's answer to a registration: the credentials the device signs in with.
    /// </summary>
    public class RegisterDeviceResponseDto
    {
        public string Name { get; set; }
        public Guid DeviceId { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public RegisterDeviceStatus Status { get; set; }
    }
}
