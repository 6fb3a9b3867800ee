// Stand-in for the PC/SC smart-card stack with an ACS ACR1252U reader attached (a device), for running the reader without hardware.
// Inputs, read at each call: PCSC_READER = name of the attached reader (unset = none), PCSC_CARD = UID in hex of the card on it (unset = no card).
using System;

namespace PCSC
{
    public interface ISCardReader : IDisposable
    {
        SCardProtocol Protocol { get; }
        IDisposable Transaction(SCardReaderDisposition disposition);
        int Transmit(SCardPCI sendPci, byte[] sendBuffer, int sendBufferLength, SCardPCI receivePci, byte[] receiveBuffer, int receiveBufferLength);
    }
}
