using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NorlaDex.Models.DTO
{
    /// <summary>
    /// One enrolment sent to the cloud; the subclasses carry the fingerprint or the card.
    /// </summary>
    public abstract class EnrollRequestDto
    {
        public Guid Id { get; set; }
        public Guid EmployeeId { get; set; }
        public DateTime DateTime { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public EnrollType EnrollType { get; set; }
    }
}
