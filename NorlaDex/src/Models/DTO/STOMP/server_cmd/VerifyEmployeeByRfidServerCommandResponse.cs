/*
 * Reply to a card verify command. Besides the command id and result, it carries the captured bytes
 * given to the constructor.
 */
using System;

namespace NorlaDex.Models.DTO.STOMP.server_cmd
{
    public class VerifyEmployeeByRfidServerCommandResponse : ServerCommandResponse
    {
        public VerifyEmployeeByRfidServerCommandResponse(Guid cmdId, bool result, byte[] captured)
            : base(ServerCommand.VERIFY_EMPLOYEE_BY_RFID, cmdId, result)
        {
            Captured = captured;
        }

        public byte[] Captured { get; private set; }
    }
}
