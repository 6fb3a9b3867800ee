/*
 * Wraps a card reader so that one capture request serves either enrollment or verification against
 * a list of card codes. Init subscribes to the reader's events and opens it, and it must run
 * before any other member because they all use the stored reader. Enroll and Verification set a
 * shared mode flag and then ask the reader for a code. The private handlers read that flag to
 * choose between forwarding the card and comparing it with the stored codes, and they route reader
 * errors the same way. SendToServer wraps a captured card in a new EmployeeCard and sends it to
 * the cloud service.
 */
using CardReaders;
using CardReaders.EventArgs;
using NLog;
using System.Collections.Generic;
using System.Linq;
using NorlaDex.Models;

namespace NorlaDex.Services.EnrollServices
{
    public class CardEnrollService : ICardEnrollService
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private ICardReader _cardReader;
        private ISelrinexCloudService _selrinexCloudService;
        /// <summary>
        /// Holds the mode from the last Enroll or Verification call; both event handlers read it
        /// when the reader reports back.
        /// </summary>
        private bool _isVerification;
        private IList<byte[]> _rfids;

        /// <summary>
        /// Each call adds another subscription to the given reader's events.
        /// </summary>
        public void Init(ICardReader cardReader, ISelrinexCloudService selrinexCloudService)
        {
            _logger.Info("CardEnrollService - start init");
            _cardReader = cardReader;
            _selrinexCloudService = selrinexCloudService;
            _cardReader.CardCodeCaptured += CardCodeCapturedEvent;
            _cardReader.ExceptionOccured += ExceptionOccuredEvent;
            _cardReader.OpenReader();
        }

        public bool IsReaderEnabled      
        {
            get {  return _cardReader.IsCardReaderEnabled; }      
        }

        public event System.EventHandler<CardCodeCapturedEventArgs> CardCodeCaptured;
        public event System.EventHandler<ExceptionOcceredEventArgs> ExceptionOccured;
        public event System.EventHandler<RfidVerificationComplitedEventArgs> RfidVerificationComplited;
        public event System.EventHandler<ExceptionOcceredEventArgs> VereficationExceptionOccured;

        public void Enroll()
        {
            _logger.Info("CardEnrollService - start enroll");
            _isVerification = false;
            _cardReader.GetCardCode();
        }

       public void Verification(IList<byte[]> rfids)
       {
            _logger.Info("CardEnrollService - start verification");
            // With the reader disabled, verification fails at once with an empty code, and no
            // capture is requested.
            if (!IsReaderEnabled)
            {
                RfidVerificationComplited?.Invoke(this, new RfidVerificationComplitedEventArgs(false, new byte[] { }));
                return;
            }
            _isVerification = true;
            // The list is only read later, when the captured-code handler runs.
            _rfids = rfids;
            _cardReader.GetCardCode();           
       }

       public void CancelEnroll()
        {
            _logger.Info("CardEnrollService - cancel enroll");
            _cardReader.CancelGetCardCode();
        }

        public void SendToServer(CardCodeCapturedEventArgs args, System.Guid employeeId)
        {
            _logger.Info("CardEnrollService - start send to server");
            var enrollCardRequests = new List<EmployeeCard>();
            var enrollCardEvent = new EmployeeCard
            {
                Id = System.Guid.NewGuid(),
                Card = args.Card,
                EmployeeId = employeeId,
            };
            enrollCardRequests.Add(enrollCardEvent);                 
            // Each call sends a list holding just one card, with a freshly generated id.
            _selrinexCloudService.SendEnrollCardRequests(enrollCardRequests);
            _logger.Info("CardEnrollService - send to server success");
        }

        private void CardCodeCapturedEvent(object sender, CardCodeCapturedEventArgs e)
        {
            _logger.Info("CardEnrollService - CardCodeCapturedEvent[" + e.Card.GetHexStringCode() + "]");
            if (_isVerification)
            {               
                 // Codes are compared byte by byte in order, so a stored {0x01,0x02} matches a
                 // card {0x01,0x02} but not {0x02,0x01}. The first matching entry is reported, and
                 // if nothing matches the result is failure with an empty code.
                 foreach(byte[] rfid in _rfids)
                {
                    if (rfid.SequenceEqual(e.Card.Code))
                    {
                        RfidVerificationComplited?.Invoke(this, new RfidVerificationComplitedEventArgs(true, rfid));
                        return;
                    }
                }
                RfidVerificationComplited?.Invoke(this, new RfidVerificationComplitedEventArgs(false, new byte[] { }));
                return;
            }
            // In enrollment mode the reader's own sender and event args are passed on unchanged.
            CardCodeCaptured?.Invoke(sender, e);
        }

        private void ExceptionOccuredEvent(object sender, ExceptionOcceredEventArgs e)
        {
            _logger.Info("CardEnrollService - ExceptionOccuredEvent["+e.Message+"]");
            if (_isVerification)
            {             
                // Errors raised during verification go to a separate event, so enrollment
                // listeners do not receive them.
                VereficationExceptionOccured?.Invoke(sender, e);
                return;
            }
            ExceptionOccured?.Invoke(sender, e);
        }
    }
}
