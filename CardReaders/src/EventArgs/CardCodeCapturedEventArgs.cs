/*
 * Carries the card that a reader captured to CardCodeCaptured subscribers.
 */
using CardReaders.Cards;
using System;

namespace CardReaders.EventArgs
{
    public class CardCodeCapturedEventArgs
    {
        public ICard Card { get; private set; }

        public CardCodeCapturedEventArgs(ICard card)
        {
            Card = card;
        }
    }
}
