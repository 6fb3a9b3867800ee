namespace NorlaDex.Models.DTO.STOMP.server_cmd
{
    /// <summary>
    /// Command names; each is also the topic segment the device subscribes to.
    /// </summary>
    public static class ServerCommand
    {
        public const string VERIFY_EMPLOYEE_BY_RFID = "verify_employee_by_rfid";
        public const string VERIFY_EMPLOYEE_BY_FINGER = "verify_employee_by_finger";
    }
}
