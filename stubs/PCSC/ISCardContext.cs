// Stand-in for the PC/SC smart-card stack with an ACS ACR1252U reader attached (a device), for running the reader without hardware.
// Inputs, read at each call: PCSC_READER = name of the attached reader (unset = none), PCSC_CARD = UID in hex of the card on it (unset = no card).
using System;

namespace PCSC
{
    public interface ISCardContext : IDisposable
    {
        string[] GetReaders();
        ISCardReader ConnectReader(string readerName, SCardShareMode mode, SCardProtocol preferredProtocols);
        void Release();
    }
}
