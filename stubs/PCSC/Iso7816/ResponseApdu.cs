// Stand-in for the PC/SC smart-card stack with an ACS ACR1252U reader attached (a device), for running the reader without hardware.
// Inputs, read at each call: PCSC_READER = name of the attached reader (unset = none), PCSC_CARD = UID in hex of the card on it (unset = no card).
using System;

namespace PCSC.Iso7816
{
    /// <summary>
    /// A response: optional data followed by the two status bytes SW1 SW2.
    /// </summary>
    public class ResponseApdu
    {
        private readonly byte[] _response;

        public ResponseApdu(byte[] buffer, int length, IsoCase isoCase, SCardProtocol protocol)
        {
            if (buffer == null || length < 2 || length > buffer.Length)
            {
                throw new ArgumentException("A response needs at least the two status bytes");
            }
            _response = new byte[length];
            Array.Copy(buffer, _response, length);
        }

        public bool HasData
        {
            get { return _response.Length > 2; }
        }

        public byte[] GetData()
        {
            var data = new byte[_response.Length - 2];
            Array.Copy(_response, data, data.Length);
            return data;
        }
    }
}
