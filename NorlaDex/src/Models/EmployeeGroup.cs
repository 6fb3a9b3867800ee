/*
 * An employee group, by id and name, as the device holds it.
 */
using System;

namespace NorlaDex.Models
{
    public class EmployeeGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
