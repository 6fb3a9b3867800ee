// Stand-in for the PC/SC smart-card stack with an ACS ACR1252U reader attached (a device), for running the reader without hardware.
// Inputs, read at each call: PCSC_READER = name of the attached reader (unset = none), PCSC_CARD = UID in hex of the card on it (unset = no card).
using PCSC.Exceptions;
using System;

namespace PCSC
{
    internal class SCardContext : ISCardContext
    {
        internal const string ReaderVariable = "PCSC_READER";
        internal const string CardVariable = "PCSC_CARD";

        private bool _released;

        public string[] GetReaders()
        {
            CheckEstablished();
            var readerName = Environment.GetEnvironmentVariable(ReaderVariable);
            if (string.IsNullOrEmpty(readerName))
            {
                return new string[0];
            }
            return new[] { readerName };
        }

        /// <summary>
        /// Throws RemovedCardException when no card lies on the reader.
        /// </summary>
        public ISCardReader ConnectReader(string readerName, SCardShareMode mode, SCardProtocol preferredProtocols)
        {
            CheckEstablished();
            var attachedReader = Environment.GetEnvironmentVariable(ReaderVariable);
            if (string.IsNullOrEmpty(attachedReader) || attachedReader != readerName)
            {
                throw new InvalidOperationException(string.Format("Reader \"{0}\" is not connected", readerName));
            }
            if ((preferredProtocols & SCardProtocol.T1) == 0)
            {
                throw new InvalidOperationException("The card supports only protocol T1");
            }

            // Reading the card here checks that one is present and that its UID is valid.
            ReadCardUid();
            return new SCardReader(readerName);
        }

        public void Release()
        {
            CheckEstablished();
            _released = true;
        }

        public void Dispose()
        {
            _released = true;
        }

        internal static byte[] ReadCardUid()
        {
            var uid = Environment.GetEnvironmentVariable(CardVariable);
            if (string.IsNullOrWhiteSpace(uid))
            {
                throw new RemovedCardException("No card on the reader");
            }

            uid = uid.Replace(" ", string.Empty);
            if (uid.Length % 2 != 0)
            {
                throw new FormatException(string.Format("Card UID \"{0}\" is not valid hex", uid));
            }

            var bytes = new byte[uid.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                var pair = uid.Substring(i * 2, 2);
                if (!Uri.IsHexDigit(pair[0]) || !Uri.IsHexDigit(pair[1]))
                {
                    throw new FormatException(string.Format("Card UID \"{0}\" is not valid hex", uid));
                }
                bytes[i] = Convert.ToByte(pair, 16);
            }
            return bytes;
        }

        private void CheckEstablished()
        {
            if (_released)
            {
                throw new InvalidOperationException("The context was released");
            }
        }
    }
}
