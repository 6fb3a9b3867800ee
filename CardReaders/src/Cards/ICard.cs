/*
 * Read-only card contract: raw code bytes, type, and two string renderings.
 */
using System;

namespace CardReaders.Cards
{
    public interface ICard
    {
        byte[] Code { get; }
        CardType Type { get; }
        string GetStringCode();
        string GetHexStringCode();
    }
}
