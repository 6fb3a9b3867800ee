/*
 * A group's id and name, as listed in CloudData.EmployeeGroups.
 */
using System;

namespace NorlaDex.Models.DTO
{
    public class EmployeeGroupDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
