/*
 * A card enrolment: the raw code and card type, with the type sent by name.
 */
using CardReaders.Cards;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NorlaDex.Models.DTO
{
    public class EnrollCardDto : EnrollRequestDto
    {
        public byte[] CardCode { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public CardType Type { get; set; }
    }
}
