/*
 * Holds one employment record for a person: the employer, a contact's details, the position,
 * salary and the employment dates. Every DateTime starts at the fixed date in its initializer
 * rather than DateTime.MinValue, so a record that was never given a date holds that value.
 */
using System;

namespace TorreLor.Model
{
    public class EmploymentDetail
    {
        public int ID { get; set; }
        public string Company { get; set; }
        public string ContactName { get; set; }
        public string ContactEmail { get; set; }
        public string ContactMobile { get; set; }
        public string ContactPhone { get; set; }
        public bool CurrentEmployment { get; set; }
        public string Position { get; set; }
        public double Salary { get; set; }
        public DateTime StartDate { get; set; } = new DateTime(2000, 01, 01);
        public DateTime EndDate { get; set; } = new DateTime(2000, 01, 01);
        public DateTime DateAddedUTC { get; set; } = new DateTime(2000, 01, 01);
        public DateTime LastUpdatedUTC { get; set; } = new DateTime(2000, 01, 01);
    }
}
