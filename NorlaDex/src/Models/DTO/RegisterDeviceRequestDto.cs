/*
 * A registration request with the device's name and id.
 */
using System;

namespace NorlaDex.Models.DTO
{
    public class RegisterDeviceRequestDto
    {
        public string Name { get; set; }
        public Guid DeviceId { get; set; }
    }
}
