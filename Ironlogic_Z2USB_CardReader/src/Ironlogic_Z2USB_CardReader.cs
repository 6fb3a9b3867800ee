/*
 * Reads card codes from a USB reader through one static FTDI reader that every instance of the
 * class shares. OpenReader must come first: it opens the default device and routes its data and
 * error events here. GetCardCode then starts capture on a new thread. Each chunk of data is
 * decoded as UTF-8 text and matched against the Em-Marine or Mifare 1K format, and a parsed code
 * is raised as a card before capture is stopped. CloseReader stops capture and releases the
 * device.
 */
using CardReaders.Cards;
using FTDIDriver;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace CardReaders
{
    public class Ironlogic_Z2USB_CardReader : CardReader
    {
        /// <summary>
        /// Static, so opening the reader through one instance makes it open for all of them, and a
        /// second OpenReader on any instance reports an error.
        /// </summary>
        static FTDIReader _ftdiReader = null;

        /// <summary>
        /// Set when capture starts and cleared by Cancel, so Cancel skips StopCapture when nothing
        /// is running.
        /// </summary>
        bool _enrollCardStarted = false;

        public override void OpenReader()
        {
            if (_ftdiReader != null)
            {
                RaiseException("Already opened");
                return;
            }

            _ftdiReader = FTDIReaderFactory.OpenDefault();

            if(_ftdiReader == null)
            {
                RaiseException("Device is not connected");
                return;
            }

            _ftdiReader.DataCaptured += DataCapturedEvent;
            _ftdiReader.ExceptionOccured += (sender, args) => RaiseException(args.Message);
        }

        public override void GetCardCode()
        {
            if (_ftdiReader == null)
            {
                RaiseException("You must open device");
                return;
            }

            // Capture runs on its own thread so this call returns at once; codes arrive later
            // through DataCapturedEvent.
            var thread = new Thread(() =>
            {
                _ftdiReader.StartCapture(1000);
            });

            _enrollCardStarted = true;
            thread.Start();
        }

        public override void CloseReader()
        {
            // Capture is stopped first because the reader refuses to close while CurrentState
            // reports it is still working.
            Cancel();

            if (_ftdiReader == null)
            {
                return;
            }

            if (_ftdiReader.CurrentState)
            {
                RaiseException("Cant close reader in working state, please cancel capturing");
                return;
            }

            _ftdiReader.CloseReader();
            _ftdiReader = null;
        }

        public override void CancelGetCardCode()
        {
            Cancel();
        }

        public override bool IsCardReaderEnabled
        {
            get
            {
                return _ftdiReader != null;
            }

            // The setter is ignored, so the value always follows whether the shared reader is
            // open.
            protected set
            {
            }
        }

        void Cancel()
        {
            if (!_enrollCardStarted) return;

            if (_ftdiReader == null)
            {
                RaiseException("You must open device");
                return;
            }

            _ftdiReader.StopCapture();
            _enrollCardStarted = false;
        }

        void DataCapturedEvent(object sender, DataCapturedEventArgs args)
        {
            if (args.Data == null) return;

            var receivedBytes = args.Data;

            var ironLogicString = Encoding.UTF8.GetString(receivedBytes);

            // Codes are picked by the card type named in the text; a chunk that names neither type
            // raises nothing.
            if (ironLogicString.Contains("Em-Marine"))
            {
                var cardCodes = ParseIronlogicEmMarine(ironLogicString);
                if (cardCodes == null) return;
                RaiseCodeCaptured(new RfidCard(cardCodes, CardType.EM_MARINE));

                // Capture stops after a code, so reading the next card needs a new GetCardCode
                // call.
                Cancel();
            }

            if (ironLogicString.Contains("Mifare") && ironLogicString.Contains("1K"))
            {
                var cardCodes = ParseIronlogicMifareClassic(ironLogicString);
                if (cardCodes == null) return;
                RaiseCodeCaptured(new MifareCard(cardCodes, CardType.MIFARE_CLASSIC_1K));

                Cancel();
            }

            return;
        }

        byte[] ParseIronlogicEmMarine(String ironLogicString)
        {
            var match = Regex.Match(ironLogicString, @"[0-9]{3},[0-9]{5}");
            // A reply without a code, such as the first part of a line split across reads, gives
            // no card, and capture goes on.
            if (!match.Success) return null;

            var cardCodeMatchValue = match.Value;
            var firstCode = Byte.Parse(cardCodeMatchValue.Split(',').First());
            // For the text "123,04567", the first part gives 123 (0x7B) and this part gives 4567
            // (0x11D7). The bytes from BitConverter are reversed, so on a little-endian machine
            // the result is [0x7B, 0x11, 0xD7].
            var secondCode = UInt16.Parse(cardCodeMatchValue.Split(',').Last());

            var bytesToReturn = new byte[3];

            bytesToReturn[0] = firstCode;

            Array.Copy(
                sourceArray: BitConverter.GetBytes(secondCode).Reverse().ToArray(),
                sourceIndex: 0,
                destinationArray: bytesToReturn,
                destinationIndex: 1,
                length: 2
            );

            return bytesToReturn;
        }

        byte[] ParseIronlogicMifareClassic(String ironLogicString)
        {
            // Only the first run of eight uppercase hex characters is used, which gives four
            // bytes.
            var match = Regex.Match(ironLogicString, "[A-F0-9]{8}");
            if (!match.Success) return null;

            var strData = match.Value;

            // Each pair of characters is read as one hex byte, so "A1B2C3D4" becomes [0xA1, 0xB2,
            // 0xC3, 0xD4].
            return Enumerable.Range(0, strData.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(strData.Substring(x, 2), 16))
                .ToArray();
        }
    }
}
