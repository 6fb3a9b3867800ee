/*
 * Reply to a finger verify command. The command name is fixed, so only the id and the result vary.
 */
using System;

namespace NorlaDex.Models.DTO.STOMP.server_cmd
{
    public class VerifyEmployeeByFingerServerCommandResponse : ServerCommandResponse
    {
        public VerifyEmployeeByFingerServerCommandResponse(Guid cmdId, bool result)
            : base(ServerCommand.VERIFY_EMPLOYEE_BY_FINGER, cmdId, result)
        {
        }
    }
}
