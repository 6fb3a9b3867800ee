/*
 * Proximity card whose code renders as plain hex, or as two zero-padded decimal fields joined by a
 * comma.
 */
using System;

namespace CardReaders.Cards
{
    public class RfidCard : Card
    {
        public RfidCard(byte[] code, CardType type) : base(code, type)
        {
        }

        public override string GetHexStringCode()
        {
            return string.Join(string.Empty, System.Array.ConvertAll<byte, string>(Code, b => b.ToString("X2")));
        }

        /// <summary>
        /// Needs at least three bytes, and bytes after the third are ignored. Example: {0x0A, 0x01,
        /// 0x02} gives 10 padded to "010", and 1 &lt;&lt; 8 | 2 = 258 padded to "00258", so the
        /// result is "010,00258".
        /// </summary>
        public override string GetStringCode()
        {
            string fullCode = Code[0].ToString();

            //将两个字节的卡号转换为5位长的十进制值并连接字符串
            int customCode = Code[1] << 8 | Code[2];
            string customCodeString = customCode.ToString();
            var sb = new System.Text.StringBuilder();
            // Two bytes give at most 65535, so this field never needs more than five digits.
            if (customCodeString.Length < 5)
                sb.Append('0', 5 - customCodeString.Length);
            sb.Append(customCodeString);
            string numberCode = sb.ToString();
            sb.Clear();
            if (fullCode.Length < 3)
                sb.Append('0', 3 - fullCode.Length);
            sb.Append(fullCode);
            return sb.ToString() + "," + numberCode;
        }
    }
}
