using System.Collections.Generic;
using NorlaDex.Models.DTO;

namespace NorlaDex.Models
{
    /// <summary>
    /// Everything the device syncs from the cloud in one answer.
    /// </summary>
    public class CloudData
    {
        public IList<EmployeeDto> Employees { get; set; } = new List<EmployeeDto>();
        public IList<EmployeeFingerprintDto> EmployeeFingerprints { get; set; } = new List<EmployeeFingerprintDto>();
        public IList<EmployeeRfidDto> EmployeeRfids { get; set; } = new List<EmployeeRfidDto>();
        public IList<EmployeeGroupDto> EmployeeGroups { get; set; } = new List<EmployeeGroupDto>();
    }
}
