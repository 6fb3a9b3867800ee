namespace NorlaDex.Models
{
    /// <summary>
    /// One value per reader class; the setting picks the reader created at start.
    /// </summary>
    public enum SupportedCardReaders
    {
        ACR1252U_M1_CardReader,
        Emulate_CardReader,
        FTDI_7941w_CardReader,
        DalsaVel,
        Ironlogic_Z2USB_CardReader
    }
}
