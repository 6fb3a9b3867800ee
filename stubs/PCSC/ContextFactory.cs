// Stand-in for the PC/SC smart-card stack with an ACS ACR1252U reader attached (a device), for running the reader without hardware.
// Inputs, read at each call: PCSC_READER = name of the attached reader (unset = none), PCSC_CARD = UID in hex of the card on it (unset = no card).
namespace PCSC
{
    public class ContextFactory
    {
        public static readonly ContextFactory Instance = new ContextFactory();

        private ContextFactory()
        {
        }

        public ISCardContext Establish(SCardScope scope)
        {
            return new SCardContext();
        }
    }
}
