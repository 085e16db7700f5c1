/*
 * View model for editing the signed-in user's name, mobile, email and profile image, and for
 * choosing a country used to check a phone number. The constructor copies values from App.User,
 * starts loading the profile image and builds the country list. Field setters raise change
 * notifications and call OnUserInformationChange or OnEditDetailsTabChange so the view can react.
 * After a country is picked, UpdateFlagAndMobile runs GetExampleNumber, which sets isoCountryCode.
 * IsValidNumber must then succeed before FormatMobile or FormatE164 are called, because it stores
 * the parsed phoneNumber they format. UpdateUserDetails and SaveProfileImage write changes back to
 * App.User.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using Newtonsoft.Json;
using PhoneNumbers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorreLor.ViewModel.ContentViews
{
    class EditDetailsViewViewModel : BaseViewModel
    {
        private EditDetailsTab activeTab;

        public EditDetailsTab ActiveTab 
        {
            get { return activeTab; }
            set 
            {
                // Because of this comparison, assigning the current tab again raises no
                // notification and does not call OnEditDetailsTabChange.
                if (activeTab != value)
                {
                    activeTab = value;
                    NotifyPropertyChanged("ActiveTab");
                    OnEditDetailsTabChange?.Invoke();
                }
            }
        }

        private bool validatingCode;

        public bool ValidatingCode
        {
            get { return validatingCode; }
            set 
            { 
                validatingCode = value;
                NotifyPropertyChanged("ValidatingCode");
            }
        }

        private bool requestingCode;

        public bool RequestingCode
        {
            get { return requestingCode; }
            set 
            { 
                requestingCode = value;
                NotifyPropertyChanged("RequestingCode");
            }
        }

        private bool isLoading;

        public bool IsLoading
        {
            get { return isLoading; }
            set 
            { 
                isLoading = value;
                NotifyPropertyChanged("IsLoading");
            }
        }

        private ImageSource profileImage;

        public ImageSource ProfileImage
        {
            get { return profileImage; }
            set 
            {
                profileImage = value;
                NotifyPropertyChanged("ProfileImage");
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
                    NotifyPropertyChanged("FirstName");
                    // HasMandatoryFields is computed from these fields, so it is announced on
                    // every change to keep bindings to it current.
                    NotifyPropertyChanged("HasMandatoryFields");
                    OnUserInformationChange?.Invoke();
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
                    NotifyPropertyChanged("LastName");
                    NotifyPropertyChanged("HasMandatoryFields");
                    OnUserInformationChange?.Invoke();
                }
            }
        }

        private string mobile;
        
        public string Mobile 
        {
            get 
            { 
                if (mobile == null)
                {
                    return null;
                }

                // Each run of ten digits is grouped 4-3-3 for display, e.g. a stored "0412345678"
                // reads back as "0412 345 678". The field itself keeps the raw value.
                return Regex.Replace(mobile, @"(\d\d\d\d)(\d\d\d)(\d\d\d)", "$1 $2 $3");
            }
            set 
            { 
                if (mobile != value) 
                {
                    mobile = value;
                    NotifyPropertyChanged("Mobile");
                    NotifyPropertyChanged("HasMandatoryFields");
                    OnUserInformationChange?.Invoke();
                }
            }
        }

        private string email;

        public string Email 
        {
            get { return email; }
            set 
            { 
                if (email != value) 
                {
                    email = value;
                    NotifyPropertyChanged("Email");
                    NotifyPropertyChanged("HasMandatoryFields");
                    OnUserInformationChange?.Invoke();
                }
            }
        }

        private bool IsValidEmailFormat
        {
            get 
            {
                string regex = @"^\s*\w+([\-'\.\+]\w*)*@\w+([\-\.]\w+)*(\.\w+)+\s*$";
                
                if (String.IsNullOrEmpty(email))
                {
                    return false;
                }

                // With this timeout, Regex throws RegexMatchTimeoutException instead of running
                // long. There is no catch here, so the exception reaches whoever reads
                // HasMandatoryFields.
                var match = Regex.IsMatch(email, regex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                return match;
            }
        }

        public bool HasMandatoryFields
        {
            get { 
                // Lifted comparisons against null give false, so a null field counts as missing.
                bool hasNumber = mobile?.Length > 0;
                bool hasName = ((firstName?.Length > 0) && (lastName?.Length > 0));
                bool hasEmail = ((email?.Length > 0) && IsValidEmailFormat);

                return hasNumber && hasName && hasEmail;
            }
        }

        public Action OnUserInformationChange
        {
            get;
            set;
        }

        public Action OnEditDetailsTabChange
        {
            get;
            set;
        }

        public bool IsGuestUser
        {
            // Read from App.User on every access. No change notification is raised for it.
            get { return App.User.IsGuestUser(); }
        }

        private string selectedCountry;

        public string SelectedCountry
        {
            get { return selectedCountry; }
            set { 
                if (selectedCountry != value)
                {
                    selectedCountry = value;
                    NotifyPropertyChanged("SelectedCountry");
                }
            }
        }

        private List<string> countryList;

        public List<string> CountryList
        {
            get { return countryList; }
            set { 
                countryList = value;
                NotifyPropertyChanged("CountryList");
            }
        }

        private string emojiFlag;

        public string EmojiFlag
        {
            get { return emojiFlag; }
            set 
            { 
                emojiFlag = value;
                NotifyPropertyChanged("EmojiFlag");
            }
        }

        private string exNumber;

        public string ExNumber
        {
            get { return exNumber; }
            set 
            { 
                exNumber = value;
                NotifyPropertyChanged("ExNumber");
            }
        }
        private int callingCode;

        public int CallingCode
        {
            get { return callingCode; }
            set 
            { 
                callingCode = value;
                NotifyPropertyChanged("CallingCode");
            }
        }




        /// <summary>
        /// The single libphonenumber helper used for all region lookups, parsing and formatting in
        /// this class.
        /// </summary>
        PhoneNumberUtil phoneNumberUtil = PhoneNumberUtil.GetInstance();

        /// <summary>
        /// Stays null until IsValidNumber parses a number. IsValidNumber overwrites it on each
        /// successful parse, even when the number is then rejected.
        /// </summary>
        PhoneNumber phoneNumber;

        /// <summary>
        /// Set by GetExampleNumber from SelectedCountry. IsValidNumber uses it as the default
        /// region when parsing.
        /// </summary>
        string isoCountryCode;

        public EditDetailsViewViewModel()
        {
            this.FirstName = App.User.FirstName;
            this.LastName = App.User.LastName;
            this.Mobile = App.User.Mobile;
            this.Email = App.User.Email;

            // The image load is not awaited, so ProfileImage may be set after the constructor
            // returns.
            SetProfileImageAsync(GetProfileImageURI());

            this.ActiveTab = EditDetailsTab.ConfirmDetails;

            // Keys of Globals.IsoCountryCode are English names and values are region codes. Each
            // entry becomes "<flag> <name> (+<calling code>)", the format GetExampleNumber later
            // takes apart.
            CountryList = Globals.IsoCountryCode.Select(c => CountryNameAndDetails(c.Value, c.Key)).ToList();
        }


        public void UpdateUserDetails()
        {
            // Names are trimmed before storing. Email is copied as typed, and the mobile number is
            // not written back here.
            App.User.FirstName = this.FirstName.Trim();
            App.User.LastName = this.LastName.Trim();
            App.User.Email = this.Email;
        }

        /// <summary>
        /// The method is async void, so callers cannot observe failures. Exceptions are logged
        /// instead.
        /// </summary>
        public async void SetProfileImageAsync(Uri imageURI)
        {
            try
            {
                if (imageURI == null)
                {
                    // The string converts implicitly to an ImageSource for the bundled placeholder
                    // image.
                    ProfileImage = "user_profile.png";
                    return;
                }
       
                var source = new UriImageSource
                {
                    Uri = imageURI,
                    CachingEnabled = false
                };

                // If an image is already shown, all FFImageLoading caches are cleared before the
                // new source is assigned. The new source also has caching disabled.
                if (ProfileImage != null)
                {
                    await FFImageLoading.ImageService.Instance.InvalidateCacheAsync(FFImageLoading.Cache.CacheType.All);
                }

                this.ProfileImage = source;

            }
            catch (Exception sparkException)
            {
                Logger.LogError("EditDetailsViewViewModel", "SetProfileImageAsync", sparkException);
            }
        }

        /// <summary>
        /// Newtonsoft serializes the byte array as a base64 JSON string. The method returns null on
        /// a failed request, an empty or "null" body, or a link that is not an absolute URI. Only a
        /// valid URI is saved to App.User and persisted.
        /// </summary>
        public async Task<Uri> SaveProfileImage(byte[] imageData)
        {
            string dataJson = JsonConvert.SerializeObject(imageData);

            HttpResponse response = await RemoteDataService.Instance.HttpPost("api/User/SaveProfileImage", dataJson);

            if (response != null && !response.Error)
            {
                // A body of "null" is JSON null, so it is treated the same as no link.
                if (string.IsNullOrEmpty(response.Value) || response.Value == "null")
                {
                    return null;
                }

                var link = JsonConvert.DeserializeObject<string>(response.Value);
                Uri imageURI;

                // The TryCreate result is not checked directly. imageURI stays null on failure,
                // and the check below handles that.
                Uri.TryCreate(link, UriKind.Absolute, out imageURI);

                if (imageURI != null)
                {
                    App.User.ProfileImageURL = link;
                    await App.UserService.SaveUser();
                }

                return imageURI;
            }

            return null;
        }

        /// <summary>
        /// Call this after SelectedCountry changes. If the selection cannot be parsed or looked up,
        /// the error is logged and the previous flag and calling code stay in place.
        /// </summary>
        public void UpdateFlagAndMobile()
        {
            try
            {
                ExNumber = GetExampleNumber();
                
                if (isoCountryCode != null)
                {
                    CallingCode = phoneNumberUtil.GetCountryCodeForRegion(isoCountryCode);
                    EmojiFlag = ISORegionNameToFlagEmoji(isoCountryCode);
                }
            }
            catch (Exception sparkException)
            {
                Logger.LogError("EditDetailsViewViewModel", "UpdateFlagAndMobile", sparkException);
            }
        }

        public string GetExampleNumber()
        {
            // Extracts the name from "<flag> <name> (+code)". For "F France (+33)" with a 4-char
            // flag F: start is 5, end is 11 (the space before "("), length is 6, giving "France".
            var start = SelectedCountry.IndexOf(' ') + 1;
            var end = SelectedCountry.LastIndexOf('(') - 1;
            var length = end - start;

            var name = SelectedCountry.Substring(start, length);
            // Throws KeyNotFoundException when the name is not a key. UpdateFlagAndMobile catches
            // this.
            isoCountryCode = Globals.IsoCountryCode[name];

            // The example mobile number for the region, formatted in national style, fills
            // ExNumber.
            var ex = phoneNumberUtil.GetExampleNumberForType(isoCountryCode, PhoneNumberType.MOBILE);

            return phoneNumberUtil.Format(ex, PhoneNumberFormat.NATIONAL);
        }

        public string ISORegionNameToFlagEmoji(string regionCode)
        {
            // Each letter is shifted into the Unicode regional-indicator range: 'A' (0x41) +
            // 0x1F1A5 = 0x1F1E6. Two such symbols render as the country flag.
            return string.Concat( regionCode.Select(c => char.ConvertFromUtf32(c + 0x1F1A5)));
        }

        public string CountryNameAndDetails(string regionCode, string englishName)
        {
            var flag = ISORegionNameToFlagEmoji(regionCode);
            // libphonenumber returns 0 for a region it does not know.
            var callingCode = phoneNumberUtil.GetCountryCodeForRegion(regionCode);
            return flag + " " + englishName + " (+" + callingCode + ")";
        }

        public string FormatMobile()
        {
            // Depends on phoneNumber having been set by an earlier IsValidNumber call.
            return phoneNumberUtil.Format(phoneNumber, PhoneNumberFormat.NATIONAL);
        }

        public string FormatE164()
        {
            return phoneNumberUtil.Format(phoneNumber, PhoneNumberFormat.E164);
        }

        /// <summary>
        /// Parses with isoCountryCode as the default region. It accepts only numbers the library
        /// types as MOBILE or FIXED_LINE_OR_MOBILE and also considers valid. Parse failures return
        /// false silently; other exceptions are logged and also return false.
        /// </summary>
        public bool IsValidNumber(string number)
        {
            try
            {
                phoneNumber = phoneNumberUtil.Parse(number, isoCountryCode);
                
                var type = phoneNumberUtil.GetNumberType(phoneNumber);
                
                return (type == PhoneNumberType.MOBILE || type == PhoneNumberType.FIXED_LINE_OR_MOBILE)
                    && phoneNumberUtil.IsValidNumber(phoneNumber);
            }
            catch (NumberParseException)
            {

            }
            catch (Exception sparkException)
            {
                Logger.LogError("EditDetailsViewViewModel", "IsValidNumber", sparkException);
            }

            return false;
        }

        /// <summary>
        /// True only while UpdateViewDetailsFromServer is copying values. Handlers of
        /// OnUserInformationChange that run during that time can check it.
        /// </summary>
        public bool UpdatingDetailsFromServer;
        public void UpdateViewDetailsFromServer()
        {
            UpdatingDetailsFromServer = true;
            FirstName = App.User.FirstName;
            LastName = App.User.LastName;
            Email = App.User.Email;
            UpdatingDetailsFromServer = false;
        }

        private Uri GetProfileImageURI()
        {
            try
            {
                // The placeholder file name counts as having no custom image. The null return then
                // makes SetProfileImageAsync show the placeholder.
                if (String.IsNullOrEmpty(App.User.ProfileImageURL) || App.User.ProfileImageURL == "user_profile.png")
                {
                    return null;
                }

                Uri imageURI;

                Uri.TryCreate(App.User.ProfileImageURL, UriKind.Absolute, out imageURI);

                return imageURI;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return null;
        }
    }
}
