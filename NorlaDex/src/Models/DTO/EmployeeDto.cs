/*
 * An employee record as the cloud sends it in CloudData; Fired exists here, while Employee has no
 * such field.
 */
using System;

namespace NorlaDex.Models.DTO
{
    public class EmployeeDto
    {
        public Guid Id { get; set; }
        public Guid GroupId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public bool Fired { get; set; }
    }
}
