using System;
using System.Collections.Generic;
using System.Linq;

namespace NorlaDex.Models
{
    /// <summary>
    /// An employee as the device shows it, with the cards and fingerprints the cloud holds.
    /// </summary>
    public class Employee
    {
        public Guid Id { get; set; }
        public Guid GroupId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public IList<EmployeeFingerprint> Fingerprints { get; set; } = new List<EmployeeFingerprint>();
        public IList<EmployeeCard> Cards { get; set; } = new List<EmployeeCard>();

        public string FullName
        {
            get { return string.Join(" ", new[] { LastName, FirstName, MiddleName }).Trim(); }
        }

        /// <summary>
        /// The surname and initials, e.g. "Zakharov I. P."; a missing first or middle name gives no initial.
        /// </summary>
        public string ShortName
        {
            get
            {
                var initials = new[] { FirstName, MiddleName }.Where(x => !string.IsNullOrEmpty(x)).Select(x => x[0] + ".");
                return string.Join(" ", initials.Prepend(LastName)).Trim();
            }
        }
    }
}
