/*
 * Turns raw code bytes plus a declared type into a card object and its string form; CodeToString
 * builds the card with CreateCard and then asks it for its string code.
 */
using CardReaders.Cards;
using System;

namespace CardReaders
{
    public static class Utilits
    {
        /// <summary>
        /// Example: MIFARE with {0x0A, 0xFF} gives "0AFF"; EM_MARINE with {10, 1, 2} gives
        /// "010,00258".
        /// </summary>
        public static string CodeToString(byte[] cardCode, CardType cardType)
        {
            var card = CreateCard(cardCode, cardType);
            if (card == null) throw new Exception("inknown_card_type");
            return card.GetStringCode();
        }

        /// <summary>
        /// Unlisted types, including UNKNOWN, fall to the default branch and become EM_MARINE
        /// proximity cards.
        /// </summary>
        public static ICard CreateCard(byte[] cardCode, CardType cardType)
        {
            ICard card = null;
            switch (cardType)
            {
                case CardType.EM_MARINE:
                    card = new RfidCard(cardCode, cardType);
                    break;
                case CardType.MIFARE_CLASSIC:
                case CardType.MIFARE_CLASSIC_1K:
                case CardType.MIFARE_PLUS:
                case CardType.MIFARE:
                    card = new MifareCard(cardCode, cardType);
                    break;
                default:
                    // The card built here reports EM_MARINE as its type, not the type passed in.
                    card = new RfidCard(cardCode, CardType.EM_MARINE);
                    break;
            }
            return card;
        }
    }
}
