/*
 * Links an employee's id to a card object from the reader library.
 */
using System;
using CardReaders.Cards;

namespace NorlaDex.Models
{
    public class EmployeeCard
    {
        public Guid Id { get; set; }
        public Guid EmployeeId { get; set; }
        public ICard Card { get; set; }
    }
}
