/*
 * A batch of enrolments sent in one SendEnrollRequests call.
 */
using System.Collections.Generic;

namespace NorlaDex.Models.DTO
{
    public class EnrollRequestsDto
    {
        public IList<EnrollRequestDto> Enrolls { get; set; }
    }
}
