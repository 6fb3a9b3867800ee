using System;
using System.Collections.Generic;

namespace NorlaDex.Models.DTO.STOMP.server_cmd
{
    /// <summary>
    /// Asks the device to scan a finger and compare it with the employee's templates.
    /// </summary>
    public class VerifyEmployeeByFingerServerCommand : Command
    {
        public Guid EmployeeId { get; set; }
        public IList<EmployeeFingerprintDto> Fingerprints { get; set; } = new List<EmployeeFingerprintDto>();
    }
}
