/*
 * Person and identity data for the occupants of a request. MMIOccupant holds contact details, the
 * primary-applicant flag, tokens and a list of MMIIdentification records. Each record describes
 * one identity document with its numbers, dates, issuing state and country, concession details
 * and, for a Medicare card, its colour. ToString joins the title and names for display.
 */
using System;
using System.Collections.Generic;

namespace TorreLor.Model
{
    public class MMIOccupant
    {
   
        public Guid AppToken { get; set; }

        public bool PrimaryApplicant { get; set; }

        public string SourceOccupantToken { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public MMITitle Title { get; set; }

        public string Email { get; set; }

        public DateTime DOB { get; set; }

        public string Mobile { get; set; }

        public string WorkPhone { get; set; }

        public string HomePhone { get; set; }

        /// <summary>
        /// Null until assigned; nothing here creates the list.
        /// </summary>
        public List<MMIIdentification> Identifications { get; set; }

        public DateTime DateAddedUTC { get; set; }

        public DateTime LastUpdatedUTC { get; set; }

        /// <summary>
        /// Skips an Empty title and any null name. The result always ends with a trailing space
        /// when any part is present.
        /// </summary>
        public override string ToString()
        {
            // For example, a non-Empty title T with first name A and a null last name gives "T A
            // ". An Empty title with both names null gives an empty string.
            return
                $"{(Title != MMITitle.Empty ? Title.ToString() + " " : "")}{(FirstName != null ? FirstName + " " : "")}{(LastName != null ? LastName + " " : "")}";
        }
    }

    public class MMIIdentification
    {
        
        public MMIIdentificationType Type { get; set; }

        public string IDNumber { get; set; }

        public DateTime IssueDate { get; set; }

        public DateTime ExpiryDate { get; set; }

        public MMIState IssueState { get; set; }

        public MMICountry IssueCountry { get; set; }

        public bool Concession { get; set; }

        public string ConcessionCardNo { get; set; }

        public MMIConcessionType ConcessionType { get; set; }

        public DateTime ConcessionExpiry { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public string IDRefNumber { get; set; }
        public MedicareCardColour MedicareCardColour { get; set; }
    }
}
