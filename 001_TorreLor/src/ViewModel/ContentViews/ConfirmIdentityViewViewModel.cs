/*
 * Holds an identity-document form: the user picks a document type, then fills in names, number,
 * issuing state or country, and expiry, and HasMandatoryFields reports whether the entries are
 * complete for that type. The chosen type is stored as its display string and turned back into an
 * MMIIdentificationType by casting its position in IdTypeList plus one, in IssuedList, IssuedIn
 * and HasMandatoryFields alike. Each input setter acts only on a real change: it raises its own
 * event, refreshes HasMandatoryFields and calls OnInformationChange. Reading IssuedList also sets
 * the ShowIssuedIn, ShowMedicare and ShowFullExpiryDate flags that choose which inputs are shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TorreLor.Model;
using TorreLor.Services;

namespace TorreLor.ViewModel.ContentViews
{
    class ConfirmIdentityViewViewModel : BaseViewModel
    {
        /// <summary>
        /// Display strings for the values Enum.GetValues yields for MMIIdentificationType, minus
        /// the first one. The list is rebuilt on every read, and other members map a position here
        /// back to a type by casting position plus one.
        /// </summary>
        public List<string> IdTypeList
        {
            get
            {
                var ret = new List<string>();
                foreach (MMIIdentificationType val in Enum.GetValues(typeof(MMIIdentificationType)).Cast<MMIIdentificationType>().Skip(1))
                {
                    ret.Add(Enumerations.GetDisplayString(val));
                }
                return ret;
            }
        }
        private string idType;
        public string IdType
        {
            get { return idType; }
            set
            {
                if (idType != value)
                {
                    idType = value;
                    NotifyPropertyChanged(nameof(IdType));
                    // A new type changes the issuer list, the default IssuedIn and the mandatory
                    // rules, so all three are refreshed here.
                    NotifyPropertyChanged(nameof(IssuedList));
                    NotifyPropertyChanged(nameof(IssuedIn));
                    NotifyPropertyChanged(nameof(HasMandatoryFields));
                    OnInformationChange?.Invoke();
                }
            }
        }

        private string firstName;
        public string FirstName
        {
            get { return firstName; }
            set
            {
                if (firstName != value)
                {
                    firstName = value;
                    NotifyPropertyChanged(nameof(FirstName));
                    NotifyPropertyChanged(nameof(HasMandatoryFields));
                    OnInformationChange?.Invoke();
                }
            }
        }
        private string middleName;
        public string MiddleName
        {
            get { return middleName; }
            set
            {
                if (middleName != value)
                {
                    middleName = value;
                    NotifyPropertyChanged(nameof(MiddleName));
                    NotifyPropertyChanged(nameof(HasMandatoryFields));
                    OnInformationChange?.Invoke();
                }
            }
        }

        private string lastName;
        public string LastName
        {
            get { return lastName; }
            set
            {
                if (lastName != value)
                {
                    lastName = value;
                    NotifyPropertyChanged(nameof(LastName));
                    NotifyPropertyChanged(nameof(HasMandatoryFields));
                    OnInformationChange?.Invoke();
                }
            }
        }
        /// <summary>
        /// Medicare colour names without the first declared name, fixed when the object is built.
        /// </summary>
        private string[] medicareCardColours = Enum.GetNames(typeof(MedicareCardColour)).Skip(1).ToArray();

        public List<string> MedicareCardColourList
        {
            get
            {
                return medicareCardColours.ToList();
            }
        }

        /// <summary>
        /// Starts as "Green". Green hides the full expiry date, so the expiry is taken from
        /// MonthExpiry and YearExpiry, as HasMandatoryFields checks; any other colour shows the
        /// full date and uses Expiry.
        /// </summary>
        private string medicareCardColour = "Green";
        public string MedicareCardColour
        {
            get
            {
                return medicareCardColour;
            }
            set
            {
                if(medicareCardColour != value)
                {
                    medicareCardColour = value;
                    if (medicareCardColour == "Green")
                    {
                        ShowFullExpiryDate = false;
                    }
                    else
                    {
                        ShowFullExpiryDate = true;
                    }
                    NotifyPropertyChanged(nameof(MedicareCardColour));
                    NotifyPropertyChanged(nameof(HasMandatoryFields));
                    OnInformationChange?.Invoke();
                }
            }
        }
        private bool showMedicare;
        public bool ShowMedicare
        {
            get { return showMedicare; }
            set
            {
               showMedicare = value;
               NotifyPropertyChanged(nameof(ShowMedicare));
            }
        }

        private bool showFullExpiryDate = true;
        public bool ShowFullExpiryDate
        {
            get { return showFullExpiryDate; }
            set
            {
                showFullExpiryDate = value;
                NotifyPropertyChanged(nameof(ShowFullExpiryDate));
            }
        }

        private string refNumber;
        public string RefNumber
        {
            get { return refNumber; }
            set
            {
                if (refNumber != value)
                {
                    refNumber = value;
                    NotifyPropertyChanged(nameof(RefNumber));
                    NotifyPropertyChanged(nameof(HasMandatoryFields));
                    OnInformationChange?.Invoke();
                }
            }
        }

        private string idNumber;
        public string IdNumber
        {
            get { return idNumber; }
            set
            {
                if (idNumber != value)
                {
                    idNumber = value;
                    NotifyPropertyChanged(nameof(IdNumber));
                    NotifyPropertyChanged(nameof(HasMandatoryFields));
                    OnInformationChange?.Invoke();
                }
            }
        }
        /// <summary>
        /// MMIState names without the first declared one; these are also the only issuers
        /// HasMandatoryFields accepts for a licence.
        /// </summary>
        private string[] states = Enum.GetNames(typeof(MMIState)).Cast<string>().Skip(1).ToArray();

        public List<string> StateList
        {
            get
            {
                return states.ToList();
            }
        }
        public List<string> CountryList
        {
            get
            {
                var countries = new List<string>();
                // Each country's label is the Name of its DisplayAttribute, read through
                // reflection; the first entry is dropped after all are collected.
                foreach (MMICountry country in Enum.GetValues(typeof(MMICountry)))
                {
                    var memInfo = typeof(MMICountry).GetRuntimeField(country.ToString());
                    var attribute = memInfo.GetCustomAttribute<DisplayAttribute>();
                    countries.Add(attribute.Name);
                }
                var result = countries.Skip(1).ToList();
                return result;
            }
        }
        /// <summary>
        /// Besides choosing the list, this getter sets the visibility flags, so a type's layout is
        /// applied when the view reads it after the IdType change event. A blank type gives
        /// StateList, Licence gives StateList, and Passport gives countries. Medicare shows the
        /// Medicare inputs and returns null. Any other type throws NotImplementedException.
        /// </summary>
        public List<string> IssuedList
        {
            get
            {
                if (String.IsNullOrWhiteSpace(idType))
                {
                    return StateList;
                }
                var type = (MMIIdentificationType)(IdTypeList.IndexOf(IdType) + 1);
                switch (type)
                {
                    case MMIIdentificationType.Licence:
                        ShowIssuedIn = true;
                        ShowMedicare = false;
                        ShowFullExpiryDate = true;
                        return StateList;
                    case MMIIdentificationType.Passport:
                        ShowIssuedIn = true;
                        ShowMedicare = false;
                        ShowFullExpiryDate = true;
                        // On UWP the raw enum member names are returned instead of their display
                        // names.
                        if(DeviceInfoService.IsUWP)
                        {
                            var itemsNoUnknown = Enum.GetNames(typeof(MMICountry)).Skip(1).ToList();
                            return itemsNoUnknown;
                        }
                        return CountryList;
                    case MMIIdentificationType.Medicare:
                        ShowIssuedIn = false;
                        ShowMedicare = true;
                        if(MedicareCardColour == "Green")
                        {
                            ShowFullExpiryDate = false;
                        }
                        else
                        ShowFullExpiryDate = true;
                        break;
                   
                    default:
                        throw new NotImplementedException();
                }
                return null;
            }
        }

        
        private string issuedIn;
        public string IssuedIn
        {
            get {
                // When a type is chosen but no issuer has been entered, a type whose cast value is
                // 2 defaults the issuer to "Australia". The default is written straight to the
                // field, so no change event or OnInformationChange call follows.
                if (!String.IsNullOrWhiteSpace(idType) && String.IsNullOrWhiteSpace(issuedIn))
                {
                    if (IdTypeList.IndexOf(IdType) + 1 == 2)
                        issuedIn = "Australia";
                }
                
                return issuedIn; }
            set
            {
                if (issuedIn != value)
                {
                    issuedIn = value;
                    NotifyPropertyChanged(nameof(IssuedIn));
                    NotifyPropertyChanged(nameof(HasMandatoryFields));
                    OnInformationChange?.Invoke();
                }
            }
        }

        private bool showIssuedIn = true;
        public bool ShowIssuedIn
        {
            get { return showIssuedIn; }
            set
            {
                showIssuedIn = value;
                NotifyPropertyChanged(nameof(ShowIssuedIn));
            }
        }

        public List<string> MonthNameList
        {
            get
            {
                // Month names of the current culture; DateTimeFormatInfo.MonthNames has 13
                // entries, the last being empty for 12-month calendars.
                return DateTimeFormatInfo.CurrentInfo.MonthNames.ToList();
            }
        }

        private string monthExpiry;
        public string MonthExpiry
        {
            get { return monthExpiry; }
            set
            {
                if (monthExpiry != value)
                {
                    monthExpiry = value;
                    NotifyPropertyChanged(nameof(MonthExpiry));
                    NotifyPropertyChanged(nameof(MonthYearIsInThePast));
                    NotifyPropertyChanged(nameof(HasMandatoryFields));
                    OnInformationChange?.Invoke();
                }
            }
        }
        public List<string> YearExpiryList
        {
            get
            {
                // Ten years from the current one: in year Y the choices are Y through Y+9, as
                // strings.
                return Enumerable.Range(DateTime.Now.Year, 10).Select(n => n.ToString()).ToList();
            }
        }

        private string yearExpiry;
        public string YearExpiry
        {
            get { return yearExpiry; }
            set
            {
                if (yearExpiry != value)
                {
                    yearExpiry = value;
                    NotifyPropertyChanged(nameof(YearExpiry));
                    NotifyPropertyChanged(nameof(MonthYearIsInThePast));
                    NotifyPropertyChanged(nameof(HasMandatoryFields));
                    OnInformationChange?.Invoke();
                }
            }
        }
        public bool MonthYearIsInThePast
        {
            get
            {
                // Returns true only when the chosen year equals the current year and the month's
                // position is before the current month. In month 5, choosing the third name gives
                // 5 > 3 and returns true; every other year returns false. A non-empty year must
                // parse as an integer.
                if(string.IsNullOrEmpty(monthExpiry) || string.IsNullOrEmpty(yearExpiry))
                {
                    return false;
                }

                if(DateTime.Now.Year == Convert.ToInt32(yearExpiry))
                {
                    if(DateTime.Now.Month > MonthNameList.IndexOf(monthExpiry) + 1)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private DateTime? expiry;
        public DateTime? Expiry
        {
            get { return expiry; }
            set
            {
                expiry = value;
                NotifyPropertyChanged(nameof(Expiry));
                NotifyPropertyChanged(nameof(HasMandatoryFields));
                OnInformationChange?.Invoke();
            }
        }

        public bool HasMandatoryFields
        {
            get
            {
                // Type, ID number, first name and last name must be non-blank for every type; the
                // middle name is not checked.
                if(String.IsNullOrWhiteSpace(idType) || String.IsNullOrWhiteSpace(idNumber) || string.IsNullOrWhiteSpace(firstName) || string.IsNullOrWhiteSpace(lastName))
                {
                    return false;
                }
                
                var type = (MMIIdentificationType)(IdTypeList.IndexOf(IdType) + 1);
                switch (type)
                {
                    case MMIIdentificationType.Licence:
                        // Expiry is compared with the UTC date shifted forward by 10 hours, and an
                        // expiry on that same day still passes; a licence also needs an issuer
                        // that appears in StateList.
                        if (String.IsNullOrWhiteSpace(issuedIn) || !StateList.Contains(issuedIn) || expiry == null || expiry.Value.Date < DateTime.UtcNow.AddHours(10).Date)
                            return false;
                        break;
                    case MMIIdentificationType.Passport:
                        if (expiry == null || expiry.Value.Date < DateTime.UtcNow.AddHours(10).Date)
                            return false;
                        break;
                    case MMIIdentificationType.Medicare:
                        if(MedicareCardColour == "Green")
                        {
                            // A Green card needs a reference number plus a month and year that are
                            // not in the past; other colours need the reference number and an
                            // unexpired full Expiry.
                            if (string.IsNullOrWhiteSpace(refNumber) || string.IsNullOrEmpty(monthExpiry) || String.IsNullOrEmpty(yearExpiry) || MonthYearIsInThePast)
                                return false;
                        }
                        else
                        {
                            if (string.IsNullOrWhiteSpace(refNumber) || Expiry == null || expiry.Value.Date < DateTime.UtcNow.AddHours(10).Date)
                                return false;
                        }
                        break;
                    default:
                        throw new NotImplementedException();
                }
                return true;

            }
        }
        /// <summary>
        /// Called after each real change to an input, after the change events; it stays null until
        /// a host assigns it.
        /// </summary>
        public Action OnInformationChange { get; set; }

        public ConfirmIdentityViewViewModel()
        {
            // This runs before any handler can be attached, so the OnInformationChange calls made
            // during reset do nothing here.
            ResetForm();
        }

        /// <summary>
        /// Every field is set through its property, so the assignments raise change events and call
        /// OnInformationChange.
        /// </summary>
        public void ResetForm()
        {
            IdType = "";
            FirstName = "";
            MiddleName = "";
            LastName = "";
            RefNumber = "";
            IdNumber = "";
            IssuedIn = "";
            Expiry = null;
        }
    }
}
