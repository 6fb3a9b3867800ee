/*
 * Runs each card reader through its public events, with device input taken from environment
 * variables: FTDI_FRAMES for the serial readers, and PCSC_READER and PCSC_CARD for the ACR1252U.
 * It also checks card code formatting and the empty biometric scanner. Card objects and error
 * messages share one queue in the order reported, so a test checks both results and their order.
 * Dispose clears every variable, so each test starts with no device, frame or card.
 */
using System;
using System.Collections.Concurrent;
using BiometricScanners;
using BiometricScanners.Types;
using CardReaders;
using CardReaders.Cards;
using Xunit;
using static NorlaDex.Tests.TestUtilits;

namespace NorlaDex.Tests
{
    public class CardReadersTests : IDisposable
    {
        private readonly BlockingCollection<object> _events = new BlockingCollection<object>();
        private CardReader _reader;

        public void Dispose()
        {
            _reader?.CloseReader();
            Environment.SetEnvironmentVariable("FTDI_FRAMES", null);
            Environment.SetEnvironmentVariable("PCSC_READER", null);
            Environment.SetEnvironmentVariable("PCSC_CARD", null);
        }

        private void Open(CardReader reader)
        {
            _reader = reader;
            // Both handlers are attached before OpenReader, so an error raised while opening, such
            // as Device is not connected, is already queued.
            reader.CardCodeCaptured += (s, e) => _events.Add(e.Card);
            reader.ExceptionOccured += (s, e) => _events.Add(e.Message);
            reader.OpenReader();
        }

        /// <summary>
        /// A reader stops its capture just after it reports; the next read starts after that.
        /// </summary>
        private object Read()
        {
            System.Threading.Thread.Sleep(200);
            _reader.GetCardCode();
            return Next(_events, 40000);
        }

        [Fact]
        public void CardCodesFollowTheCardType()
        {
            // Trace for EM-Marine: 07 gives 7, padded to 007, and 01 2C gives 300, padded to
            // 00300.
            Assert.Equal("007,00300", Utilits.CodeToString(new byte[] { 0x07, 0x01, 0x2C }, CardType.EM_MARINE));
            Assert.Equal("04A1B2C3", Utilits.CodeToString(new byte[] { 0x04, 0xA1, 0xB2, 0xC3 }, CardType.MIFARE));
            Assert.Equal("5A11C309", Utilits.CodeToString(new byte[] { 0x5A, 0x11, 0xC3, 0x09 }, CardType.MIFARE_CLASSIC_1K));
            // An UNKNOWN type still yields an EM-Marine RfidCard: FF gives 255 and FF FF gives
            // 65535.
            var unlisted = Utilits.CreateCard(new byte[] { 0xFF, 0xFF, 0xFF }, CardType.UNKNOWN);
            Assert.IsType<RfidCard>(unlisted);
            Assert.Equal(CardType.EM_MARINE, unlisted.Type);
            Assert.Equal("255,65535", unlisted.GetStringCode());
        }

        [Fact]
        public void Ftdi7941wReadsAFrameAndRejectsBadOnes()
        {
            // <STX> 00 00 <status 0x81> <len 4> <data> <XOR of bytes 2..n-2>
            Environment.SetEnvironmentVariable("FTDI_FRAMES",
                "02 00 00 81 04 A1 B2 C3 D4 81;02 00 00 81 04 A1 B2 C3 D4 00;02 00 00 80 00 80");
            Open(new FTDI_7941w_CardReader());
            Assert.True(_reader.IsCardReaderEnabled);

            // By the format above, the XOR of 00 00 81 04 A1 B2 C3 D4 is 81, the first frame's
            // last byte. The second frame ends in 00 instead, and the third has a matching
            // checksum 80 but status 80, so each later Read meets one error in turn.
            var card = Assert.IsType<MifareCard>(Read());
            Assert.Equal(new byte[] { 0xA1, 0xB2, 0xC3, 0xD4 }, card.Code);
            Assert.Equal(CardType.MIFARE_CLASSIC, card.Type);
            Assert.Equal("CHECKSUM_ERROR", Read());
            Assert.Equal("FAIL_RETURN_CODE", Read());
        }

        [Fact]
        public void DalsaVelReadsANineByteFrame()
        {
            Environment.SetEnvironmentVariable("FTDI_FRAMES", "02 0A 00 00 00 7B B2 6E AD;02 0A 00 00 00 7B B2 6E AE");
            Open(new DalsaVel());

            // The XOR of 0A 00 00 00 7B B2 6E is AD, the first frame's last byte. 7B is 123 and B2
            // 6E is 45678, and the second frame differs only in its last byte.
            var card = Assert.IsType<RfidCard>(Read());
            Assert.Equal(CardType.EM_MARINE, card.Type);
            Assert.Equal("123,45678", card.GetStringCode());
            Assert.Equal("check sum not valid", Read());
        }

        [Fact]
        public void FtdiReadersReportAMissingDevice()
        {
            // FTDI_FRAMES is left unset here, and with it the reader reports Device is not
            // connected while opening.
            Open(new DalsaVel());
            Assert.Equal("Device is not connected", Next(_events));
            Assert.False(_reader.IsCardReaderEnabled);
            // A capture asked of a reader that failed to open reports You must open device instead
            // of reading.
            _reader.GetCardCode();
            Assert.Equal("You must open device", Next(_events));
        }

        [Fact]
        public void IronlogicParsesEmMarineAndMifareLines()
        {
            Environment.SetEnvironmentVariable("FTDI_FRAMES", "text:Em-Marine[5200] 123,45678;text:Mifare[0000] 1K A1B2C3D4");
            Open(new Ironlogic_Z2USB_CardReader());

            var emMarine = Assert.IsType<RfidCard>(Read());
            // The text 123,45678 becomes the code bytes 7B B2 6E, and the 1K in the Mifare line
            // selects MIFARE_CLASSIC_1K.
            Assert.Equal(new byte[] { 0x7B, 0xB2, 0x6E }, emMarine.Code);
            var mifare = Assert.IsType<MifareCard>(Read());
            Assert.Equal(new byte[] { 0xA1, 0xB2, 0xC3, 0xD4 }, mifare.Code);
            Assert.Equal(CardType.MIFARE_CLASSIC_1K, mifare.Type);
        }

        [Fact]
        public void Acr1252uReadsTheCardUid()
        {
            // Only the reader is set, so GetReaders lists it, and the card is still missing when
            // the first capture starts.
            Environment.SetEnvironmentVariable("PCSC_READER", "ACS ACR1252 1S CL Reader PICC 0");
            Open(new ACR1252U_M1_CardReader());
            Assert.True(_reader.IsCardReaderEnabled);
            // A scan cancelled and started again while its thread waits reports the card once.
            _reader.GetCardCode();
            System.Threading.Thread.Sleep(100);
            _reader.CancelGetCardCode();
            // PCSC_CARD is set only after the cancel, so the one card reported must come from the
            // capture that Read starts.
            Environment.SetEnvironmentVariable("PCSC_CARD", "04A1B2C3");

            var card = Assert.IsType<MifareCard>(Read());
            // No second event may follow within 1500 ms; one would mean the cancelled capture also
            // read the card.
            Assert.False(_events.TryTake(out _, 1500));
            Assert.Equal("04A1B2C3", card.GetStringCode());
            Assert.Equal(CardType.MIFARE, card.Type);
        }

        [Fact]
        public void Acr1252uWithoutReaderIsNotConnected()
        {
            // _reader stays null, so Dispose has nothing to close, and with PCSC_READER unset the
            // reader list is empty.
            var reader = new ACR1252U_M1_CardReader();
            reader.ExceptionOccured += (s, e) => _events.Add(e.Message);
            reader.OpenReader();
            Assert.Equal("Device is not connected", Next(_events));
            Assert.False(reader.IsCardReaderEnabled);
        }

        [Fact]
        public void EmulateReaderAlwaysFails()
        {
            Open(new Emulate_CardReader());
            Assert.Equal("UNKNOWN_ERROR", Read());
        }

        [Fact]
        public void EmptyScannerFailsVerificationAtOnce()
        {
            var scanner = new EmptyBiometricScanner();
            scanner.VerificationCompleted += (s, e) => _events.Add(e);
            // A null startup is passed, and the test expects FAIL without a verified match.
            scanner.Verification(new BiometricScanner.Types.VerificationStartup(null));
            var result = (BiometricScanner.EventArgs.FingerprintVerificationComplitedEventArgs)Next(_events, 0);
            Assert.Equal(EnrollmentResult.FAIL, result.Result);
            Assert.False(result.VerifySucceed);
        }
    }
}
