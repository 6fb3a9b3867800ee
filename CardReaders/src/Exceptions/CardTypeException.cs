/*
 * Thrown when a card cannot render its code in a requested form.
 */
using System;

namespace CardReaders.Exceptions
{
    public class CardTypeException : Exception
    {
        public CardTypeException(string message = null) : base(message) { }
    }
}
