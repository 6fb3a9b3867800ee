/*
 * Contract for a card reader, shaped like the fingerprint one. Init comes first, then Enroll or
 * Verification against known rfids. Results and errors come through events, with a separate
 * exception event during verification, and a captured code goes to SendToServer.
 */
using System;
using System.Collections.Generic;
using CardReaders;
using CardReaders.EventArgs;

namespace NorlaDex.Services
{
    public interface ICardEnrollService
    {
        event EventHandler<CardCodeCapturedEventArgs> CardCodeCaptured;
        event EventHandler<ExceptionOcceredEventArgs> ExceptionOccured;
        event EventHandler<RfidVerificationComplitedEventArgs> RfidVerificationComplited;
        event EventHandler<ExceptionOcceredEventArgs> VereficationExceptionOccured;

        bool IsReaderEnabled { get; }

        void Init(ICardReader cardReader, ISelrinexCloudService selrinexCloudService);
        void Enroll();
        void Verification(IList<byte[]> rfids);
        void CancelEnroll();
        void SendToServer(CardCodeCapturedEventArgs args, Guid employeeId);
    }
}
