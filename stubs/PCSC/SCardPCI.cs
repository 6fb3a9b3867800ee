// Stand-in for the PC/SC smart-card stack with an ACS ACR1252U reader attached (a device), for running the reader without hardware.
// Inputs, read at each call: PCSC_READER = name of the attached reader (unset = none), PCSC_CARD = UID in hex of the card on it (unset = no card).
namespace PCSC
{
    /// <summary>
    /// Protocol control information sent with or received from a command.
    /// </summary>
    public class SCardPCI
    {
        public SCardPCI()
        {
            Protocol = SCardProtocol.Unset;
        }

        private SCardPCI(SCardProtocol protocol)
        {
            Protocol = protocol;
        }

        public SCardProtocol Protocol { get; private set; }

        public static SCardPCI GetPci(SCardProtocol protocol)
        {
            return new SCardPCI(protocol);
        }
    }
}
