/*
 * Holds the primary mover's registration form: identity and contact details, chosen providers and
 * tariffs per connection type, addresses, ID document, life support, disconnection details,
 * consent, a second applicant, terms text and agency branding. DataAnnotations attributes give
 * labels (Display), date formats (DisplayFormat) and validation rules (Required, MaxLength,
 * RegularExpression), which take effect only when a validator or model binder runs over the
 * object. The constructor stamps today's UTC date and the date 90 days later as strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TorreLor.Model
{
    // Register model for primary mover in Move In process

    public class Register
    {
        /// <summary>
        /// NMI and MIRN are plain strings with no validation attribute.
        /// </summary>
        public string NMI { get; set; }
        public string MIRN { get; set; }
        /// <summary>
        /// Both Guid properties stay Guid.Empty until assigned.
        /// </summary>
        public Guid MMIRequestGuid { get; set; }
        public Guid OccupantPublicToken { get; set; }
        [Required]
        public MMITitle Title { get; set; }
        [Required, Display (Name = "First Name")]
        public string FirstName { get; set; }
        [Required, Display(Name = "Last Name")]
        public string LastName { get; set; }
        [Display(Name = "Name")]
        public string FullName { get; set; }
        /// <summary>
        /// Nullable, so an unset birth date is null. ApplyFormatInEditMode makes the dd-MM-yyyy
        /// format apply when the field is edited as well as when it is shown.
        /// </summary>
        [Required, Display(Name = "Date of Birth"), DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}",ApplyFormatInEditMode=true)]
        public DateTime? DOB { get; set; }
        [Required]
        public string Email { get; set; }
        [Required]
        public string Mobile { get; set; }
        [Display(Name = "Home Phone")]
        public String HomePhone { get; set; }
        [Display(Name = "Work Phone")]
        public String WorkPhone { get; set; }
        public MMIOccupancyType OccupancyType { get; set; }
        /// <summary>
        /// Provider ID and name, and below them a tariff ID, are kept as separate strings for each
        /// of Elec, Gas and BGas.
        /// </summary>
        public String SelectedProviderIDElec { get; set; }
        public String SelectedProviderNamElec { get; set; }
        public String SelectedProviderIDGas { get; set; }
        public String SelectedProviderNameGas { get; set; }
        public String SelectedProviderIDBGas { get; set; }
        public String SelectedProviderNameBGas { get; set; }
        
        public MMIConnectionType ConnectionType { get; set; }
        public String SelectedPlanTariffIDElec { get; set; }
        public String SelectedPlanTariffIDGas { get; set; }
        public String SelectedPlanTariffIDBGas { get; set; }
        [Display(Name = "New Connection Address")]
        public String Address { get; set; }
        public MMIState State { get; set; }
        public String StateString { get; set; }
        [Display(Name = "Move In Date")]
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}",ApplyFormatInEditMode=true)]
        public DateTime MoveInDate { get; set; }
        public bool Commerical { get; set; }
        public string ABN { get; set; }
        public bool Pool { get; set; }
        public bool Gas { get; set; }
        public bool Solar { get; set; }
        public bool EmailBilling { get; set; }
        /// <summary>
        /// When set, the alternate street, suburb, state and post code below describe the billing
        /// address; they carry labels but no Required rule.
        /// </summary>
        public bool AlternateBillingAddress { get; set; }
        [Display(Name = "Street No")]
        public string AlternateStreetNo { get; set; }
        [Display(Name = "Street Name")]
        public string AlternateStreet { get; set; }
        [Display(Name = "Suburb")]
        public string AlternateSuburb { get; set; }
        [Display(Name = "State")]
        public MMIState AlternateState { get; set; }
        [Display(Name = "Post Code")]
        public string AlternatePostCode { get; set; }
        public string Identification { get; set; }
        [Required]
        [Display(Name = "ID Type")]
        public MMIIdentificationType Type { get; set; }
        [Required]
        [Display(Name = "ID Number")]
        public string IDNumber { get; set; }
        [Required]
        [Display(Name = "Issued In")]
        public MMIState IssueState { get; set; }
        /// <summary>
        /// Expiry is formatted dd/MM/yyyy, the same pattern the constructor uses for its date
        /// strings.
        /// </summary>
        [DisplayFormat(DataFormatString = "{0:dd/MM/yyyy}",ApplyFormatInEditMode=true), Display(Name = "Expiry")]
        public DateTime? Expiry { get; set; }
        public Boolean Concession { get; set; }
        [Display(Name = "Life Support/Sensitive Load")]
        public Boolean LifeSupport { get; set; }
        [Display(Name = "What type of life support?")]
        public String LifeSupportType { get; set; }
        public Boolean DisconnectionRequired { get; set; }
        
        [Required]
        [Display(Name = "Street No")]
        public String DisconnectionStreetNo { get; set; }
        
        [Required]
        [Display(Name = "Street Name")]
        public String DisconnectionStreet { get; set; }
        
        [Required]
        [Display(Name = "Suburb")]
        public String DisconnectionSuburb { get; set; }
        
        [Required]
        [Display(Name = "State")]
        public MMIState DisconnectionState { get; set; }

        [Required]
        [RegularExpression("^((0[289][0-9]{2})|([1345689][0-9]{3})|(2[0-8][0-9]{2})|(290[0-9])|(291[0-4])|(7[0-4][0-9]{2})|(7[8-9][0-9]{2}))$")]
        [Display(Name = "Post Code")]
        public String DisconnectionPostCode { get; set; }
        /// <summary>
        /// One flag and one date for each of Elec, Gas and BGas. The dates are non-nullable, so an
        /// unset date is DateTime.MinValue.
        /// </summary>
        public Boolean DisconnectionElec { get; set; }
        public Boolean DisconnectionGas { get; set; }
        public Boolean DisconnectionBGas { get; set; }

        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}",ApplyFormatInEditMode=true), Display(Name = "Disconnection Date")]
        public DateTime DisconnectionDayElec { get; set; }
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}",ApplyFormatInEditMode=true), Display(Name = "Disconnection Date")]
        public DateTime DisconnectionDayGas { get; set; }
        [DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}",ApplyFormatInEditMode=true), Display(Name = "Disconnection Date")]
        public DateTime DisconnectionDayBGas { get; set; }

        /// <summary>
        /// All three old account number fields share the label Account No., so the label alone does
        /// not tell them apart.
        /// </summary>
        [Display(Name = "Account No.")]
        public String OldElecAcctNo { get; set; }

        [Display(Name = "Account No.")]
        public String OldGasAcctNo { get; set; }

        [Display(Name = "Account No.")]
        public String OldBGasAcctNo { get; set; }

        [Display(Name = "Connection Day"), DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}",ApplyFormatInEditMode=true),]
        public DateTime ConnectionDate { get; set; }
        public Boolean Renovations { get; set; }
        public Boolean MainSwitchOff { get; set; }
        [Required]
        [Display(Name = "I/We understand and agree:")]
        public Boolean ConsentElec { get; set; }
        [Required]
        [Display(Name = "I/We understand and agree:")]
        public Boolean ConsentGas { get; set; }

        [Display(Name = "Title")]
        public MMITitle SecondApplicantTitle { get; set; }

        /// <summary>
        /// MaxLength caps the second applicant's names at 50 characters and the phone at 20 when
        /// validated; none of the second applicant fields is Required.
        /// </summary>
        [MaxLength(50), Display(Name = "First Name")]
        public String SecondApplicantFName { get; set; }
        [MaxLength(50), Display(Name = "Last Name")]
        public String SecondApplicantLName { get; set; }

        [MaxLength(20), Display(Name = "Phone")]
        public String SecondApplicantPhone { get; set; }

        [Display(Name = "Date of Birth"), DisplayFormat(DataFormatString = "{0:dd-MM-yyyy}",ApplyFormatInEditMode=true)]
        public DateTime? SecondaryApplicantDOB { get; set; }

        /// <summary>
        /// Public fields rather than properties, set once by the constructor and not updated by any
        /// code here.
        /// </summary>
        public String nowUtc;
        public String nowUtcAdd90;
        /// <summary>
        /// Four TC lists without a suffix and four matching lists with the Gas suffix; each stays
        /// null until assigned.
        /// </summary>
        public List<string> TCGeneral { get; set; }
        public List<string> TCPrivacy { get; set; }
        public List<string> TCPayment { get; set; }
        public List<string> TCConnectionFee { get; set; }

        public List<string> TCGeneralGas { get; set; }
        public List<string> TCPrivacyGas { get; set; }
        public List<string> TCPaymentGas { get; set; }
        public List<string> TCConnectionFeeGas { get; set; }
        
        public string AgencyLogo { get; set; }
        public string AgencyName { get; set; }

        public Register()
        {
            // UtcNow gives the UTC date, which can differ from the local date near midnight. In a
            // custom format the slash is the current culture's date separator, so a culture using
            // dots prints dots.
            nowUtc = DateTime.UtcNow.ToString("dd/MM/yyyy");
            // The 90 days are added before formatting, so month and year roll over correctly.
            nowUtcAdd90 = DateTime.UtcNow.AddDays(90).ToString("dd/MM/yyyy");            
        }
    }
}
