using System;
using System.Collections.Generic;

namespace NorlaDex.Models.DTO.STOMP.server_cmd
{
    /// <summary>
    /// Asks the device to read a card and compare it with the employee's card codes.
    /// </summary>
    public class VerifyEmployeeByRfidServerCommand : Command
    {
        public Guid EmployeeId { get; set; }
        public IList<byte[]> Rfids { get; set; } = new List<byte[]>();
    }
}
