// Stand-in for the PC/SC smart-card stack with an ACS ACR1252U reader attached (a device), for running the reader without hardware.
// Inputs, read at each call: PCSC_READER = name of the attached reader (unset = none), PCSC_CARD = UID in hex of the card on it (unset = no card).
using System;

namespace PCSC
{
    /// <summary>
    /// A connection to the card on the ACR1252U. It answers GET DATA (FF CA 00 00 00) with the card
    /// UID followed by 90 00, and every other command with 6A 81 (function not supported).
    /// </summary>
    internal class SCardReader : ISCardReader
    {
        private static readonly byte[] GetUidCommand = { 0xFF, 0xCA, 0x00, 0x00, 0x00 };

        private readonly string _readerName;
        private bool _disposed;

        public SCardReader(string readerName)
        {
            _readerName = readerName;
        }

        public SCardProtocol Protocol
        {
            get { return SCardProtocol.T1; }
        }

        public IDisposable Transaction(SCardReaderDisposition disposition)
        {
            CheckConnected();
            return new TransactionScope();
        }

        public int Transmit(SCardPCI sendPci, byte[] sendBuffer, int sendBufferLength, SCardPCI receivePci, byte[] receiveBuffer, int receiveBufferLength)
        {
            CheckConnected();
            if (sendBuffer == null || sendBufferLength < 0 || sendBufferLength > sendBuffer.Length)
            {
                throw new ArgumentException("Send buffer length is not valid");
            }
            if (receiveBuffer == null || receiveBufferLength < 0 || receiveBufferLength > receiveBuffer.Length)
            {
                throw new ArgumentException("Receive buffer length is not valid");
            }

            // The card is read again here: it may have been taken away since the connect.
            var uid = SCardContext.ReadCardUid();

            byte[] response;
            if (IsGetUidCommand(sendBuffer, sendBufferLength))
            {
                response = new byte[uid.Length + 2];
                Array.Copy(uid, response, uid.Length);
                response[uid.Length] = 0x90;
                response[uid.Length + 1] = 0x00;
            }
            else
            {
                response = new byte[] { 0x6A, 0x81 };
            }

            if (response.Length > receiveBufferLength)
            {
                throw new InvalidOperationException("The receive buffer is too small");
            }
            Array.Copy(response, receiveBuffer, response.Length);
            return response.Length;
        }

        public void Dispose()
        {
            _disposed = true;
        }

        private static bool IsGetUidCommand(byte[] command, int length)
        {
            if (length != GetUidCommand.Length)
            {
                return false;
            }
            for (int i = 0; i < length; i++)
            {
                if (command[i] != GetUidCommand[i])
                {
                    return false;
                }
            }
            return true;
        }

        private void CheckConnected()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(_readerName);
            }
        }

        private class TransactionScope : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
