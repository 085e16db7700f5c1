/*
 * Plain data holder for an applicant's personal, household, income, employment, study and
 * identity-document details, with no behavior of its own. Most strings start empty and most dates
 * start at a fixed default date, so those unset values are empty rather than null and that date
 * rather than DateTime.MinValue. Several identifiers have a matching Secured string; nothing in
 * this class fills or checks that pair.
 */
using System;
using TorreLor;
using TorreLor.Model;

namespace FENLATIA.Data.Portable.Models.Applications
{
    public class ApplicantPersonalInfo
    {
        public int ID { get; set; }
        public Guid ProspectGUID { get; set; } = Guid.Empty;
        /// <summary>
        /// DateOfBirth has no initializer and so starts at DateTime.MinValue, unlike the other date
        /// fields.
        /// </summary>
        public DateTime DateOfBirth { get; set; }
        public Gender Gender { get; set; }
        public bool Smoker { get; set; }
        /// <summary>
        /// This and ApplyingWithOthers start true while the other bool flags start false, so a new
        /// instance reports pets and co-applicants until set otherwise.
        /// </summary>
        public bool ApplyingWithPets { get; set; } = true;
        public bool ApplyingWithDependents { get; set; }
        public int DependentsCount { get; set; }
        public bool ApplyingWithOthers { get; set; } = true;
        public double AnnualIncome { get; set; }
        public Occupation Occupation { get; set; }
        public OccupationStatus EmploymentStatus { get; set; }
        public StudentStatus StudentStatus { get; set; }
        public bool GovernmentPaymentReceived { get; set; }
        public bool SelfEmployed { get; set; }
        public bool FullTimeStudent { get; set; }
        public DateTime LastUpdatedUTC { get; set; } = new DateTime(2000, 1, 1);

        // Identification and others
        public string PassportNumber { get; set; }
        public Gender PassportGender { get; set; }
        public string PassportNumberSecured { get; set; } = "";


        public MedicareCardColour MedicareColor { get; set; }
        public int MedicareReferenceNo { get; set; }

        #region New MMI Enums

        /// <summary>
        /// Nullable, so null means not chosen; it sits beside the bool Smoker and nothing here
        /// keeps the two in agreement.
        /// </summary>
        public Smoker? SmokerEnum { get; set; }

        public FinancialSupport? FinancialSupportEnum { get; set; }

        #endregion

        public string LicenseNumber { get; set; } = "";
        public string LicenseNumberSecured { get; set; } = "";
        public string LicenseIssuedIn { get; set; } = "";
        public string LicenseAddress { get; set; } = "";
        public string GovernmentPaymentDetails { get; set; } = "";
        public string EmployerCompanyName { get; set; } = "";
        public string EmploymentPosition { get; set; } = "";

        public DateTime EmploymentStartDate { get; set; } = new DateTime(2000, 1, 1);
        public string EducationInstitutionName { get; set; } = "";

        public string StudentIDNumber { get; set; } = "";

        public string PassportCountry { get; set; } = "";
        public DateTime PassportExpiryDate { get; set; } = new DateTime(2000, 1, 1);
         
        public string LicenseCountry { get; set; } = "";
        public DateTime LicenseExpiryDate { get; set; } = new DateTime(2000, 1, 1);

        public string BirthCountry { get; set; } = "";
        public string BirthCertificateNumber { get; set; } = "";
        public string BirthCertificateNumberSecured { get; set; } = "";
        public string CitizenshipCertificateCountry { get; set; } = "";
        public DateTime CitizenshipCertificateIssuedDate { get; set; } = new DateTime(2000, 1, 1);
        public string CitizenshipCertificateEvidenceNo { get; set; } = "";
        public string CitizenshipCertificateEvidenceNoSecured { get; set; } = "";
        public string MedicareNumber { get; set; } = "";
        public string MedicareNumberSecured { get; set; } = "";
        public DateTime MedicareExpiryDate { get; set; } = new DateTime(2000, 1, 1);

        public string Comments { get; set; } = "";
    }
}
