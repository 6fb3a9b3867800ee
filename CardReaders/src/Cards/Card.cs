/*
 * Holds a card's raw code bytes and its type, with string conversions that throw CardTypeException
 * unless a subclass overrides them.
 */
using CardReaders.Exceptions;
using System;

namespace CardReaders.Cards
{
    public abstract class Card : ICard
    {
        private byte[] _code;
        private CardType _type;

        public Card(byte[] code, CardType type)
        {
            Code = code;
            Type = type;
        }

        public byte[] Code
        {
            get { return _code; }
            // Keeps the caller's array reference, so later changes to that array show through
            // Code.
            protected internal set { _code = value; }
        }

        public CardType Type
        {
            get { return _type; }
            protected internal set { _type = value; }
        }


        /// <summary>
        /// Card is abstract, so this base version runs only for subclasses that do not override it.
        /// </summary>
        public virtual string GetHexStringCode()
        {
            throw new CardTypeException("This card code not valid type");
        }

        public virtual string GetStringCode()
        {
            throw new CardTypeException("This card code not valid type");
        }
    }
}
