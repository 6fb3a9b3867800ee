using System;

namespace NorlaDex.Models.DTO.STOMP.server_cmd
{
    /// <summary>
    /// The device's reply to a command; CmdName picks the destination it is sent to.
    /// </summary>
    public abstract class ServerCommandResponse
    {
        protected ServerCommandResponse(string cmdName, Guid cmdId, bool result)
        {
            CmdName = cmdName;
            CmdId = cmdId;
            Result = result;
        }

        public string CmdName { get; private set; }
        public Guid CmdId { get; private set; }
        public bool Result { get; private set; }
    }
}
