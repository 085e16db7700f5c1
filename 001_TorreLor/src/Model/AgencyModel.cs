/*
 * Plain data holder for an agency: a Guid identifier plus contact details, a street address and
 * logo settings, all held as strings with no validation or logic of their own.
 */
namespace TorreLor.Model
{
    using System;

    public class AgencyModel
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Mobile { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string Website { get; set; }
        public string Address { get; set; }
        public string LogoURL { get; set; }
        public string LogoBackgroundColor { get; set; }
    }
}
