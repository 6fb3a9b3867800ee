/*
 * A card code held for an employee in CloudData. Newtonsoft writes Code as base64, and the type
 * travels as its name.
 */
using System;
using CardReaders.Cards;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NorlaDex.Models.DTO
{
    public class EmployeeRfidDto
    {
        public Guid Id { get; set; }
        public Guid EmployeeId { get; set; }
        public byte[] Code { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public CardType Type { get; set; }
    }
}
