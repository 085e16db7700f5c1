/*
 * Writes the occupant's identity document into the first identification of submitData and checks
 * it through App.MoveInPlanService. SetSubmitData fills slot 0 from the page's inputs. VerifyID
 * then sends the primary occupant as it stands, with SecretToken, and appends the returned record
 * after slot 0 when it agrees. Next is enabled only through HasMandatoryFields, set from outside.
 * moveInData, selectedPlans and submitData are public fields the owner sets after construction.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.MoveIn;

namespace TorreLor.ViewModel.MoveIn
{
    class MoveInIdentificationPageViewModel : BaseNavigationPageViewModel
    {
        #region Private
        private bool isLoading;
        private bool hasMandatoryFields;
        #endregion

        #region Public Properties
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                isLoading = value;
                NotifyPropertyChanged(nameof(IsLoading));
            }
        }

        public bool HasMandatoryFields
        {
            get
            {
                return hasMandatoryFields;
            }
            set
            {
                hasMandatoryFields = value;
                NotifyPropertyChanged(nameof(HasMandatoryFields));
                // EnableBtnNext mirrors this flag, so its change is raised here.
                NotifyPropertyChanged(nameof(EnableBtnNext));
            }
        }

        public bool EnableBtnNext
        {
            get
            {
                return hasMandatoryFields;
            }
        }
        #endregion

        #region Commands

        #region Page_OnBackClicked
        private Command page_OnBackClicked;

        public Command Page_OnBackClicked
        {
            get { return page_OnBackClicked; }
            set
            {
                if (page_OnBackClicked != value)
                {
                    page_OnBackClicked = value;
                    NotifyPropertyChanged(nameof(Page_OnBackClicked));
                }
            }
        }

        #endregion

        #endregion

        public MoveInData moveInData;
        public List<MMIDefaultPlan> selectedPlans;
        public MMIRequestSubmission submitData;

        public MoveInIdentificationPageViewModel(BindableObject page) : base(page)
        {
        }



        #region Methods

        public MMIRequestSubmission SetSubmitData(MMIIdentificationType type, string idNumber, string issuedIn, List<string> issuedList, DateTime expiry, string firstName, string middleName, string lastName, string refNumber, MedicareCardColour medicareCardColour)
        {
            // Creates slot 0 on first use; later calls overwrite that slot rather than adding
            // entries.
            if (submitData.PrimaryOccupant.Identifications.Count == 0)
            {
                MMIIdentification id = new MMIIdentification();
                submitData.PrimaryOccupant.Identifications.Add(id);
            }

            submitData.PrimaryOccupant.Identifications[0].Type = type;
            submitData.PrimaryOccupant.Identifications[0].FirstName = firstName;
            submitData.PrimaryOccupant.Identifications[0].MiddleName = middleName;
            submitData.PrimaryOccupant.Identifications[0].LastName = lastName;
            submitData.PrimaryOccupant.Identifications[0].IDNumber = idNumber;
            submitData.PrimaryOccupant.Identifications[0].ExpiryDate = expiry;

            // The common fields above are written before this switch, so an unsupported type
            // throws only after they have already changed.
            switch (type)
            {
                case MMIIdentificationType.Licence:
                    // issuedIn must be an MMIState member name, or Enum.Parse throws.
                    submitData.PrimaryOccupant.Identifications[0].IssueState = (MMIState)Enum.Parse(typeof(MMIState), issuedIn);
                    break;
                case MMIIdentificationType.Passport:
                    // Position plus one: the third entry of issuedList (index 2) gives MMICountry
                    // value 3, and text that is not found gives 0.
                    submitData.PrimaryOccupant.Identifications[0].IssueCountry = (MMICountry)(issuedList.IndexOf(issuedIn) + 1);
                    break;
                case MMIIdentificationType.Medicare:
                    submitData.PrimaryOccupant.Identifications[0].IDRefNumber = refNumber;
                    submitData.PrimaryOccupant.Identifications[0].MedicareCardColour = medicareCardColour;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type));
            }

            return submitData;
        }

        /// <summary>
        /// Returns true and appends the service's record only when type and IDNumber match exactly
        /// and, for licences and passports, the issuer also matches by the same mapping
        /// SetSubmitData uses. Medicare records are accepted on type and number alone. Each
        /// successful call appends another entry, so after one success the list holds slot 0 as
        /// entered plus the verified record.
        /// </summary>
        public async Task<bool> VerifyID(MMIIdentificationType type, string idNumber, string issuedIn, List<string> issuedList)
        {
            MMIIdentification verifiedID = await App.MoveInPlanService.GetMMIIdentification(submitData.SecretToken, submitData.PrimaryOccupant);
            // A null result from the service is treated as no match.
            if (verifiedID == null)
            {
                return false;
            }

            if (verifiedID.Type == type && verifiedID.IDNumber == idNumber)
            {
                switch (verifiedID.Type)
                {
                    case MMIIdentificationType.Licence:
                        if (verifiedID.IssueState == (MMIState)Enum.Parse(typeof(MMIState), issuedIn))
                        {
                            submitData.PrimaryOccupant.Identifications.Add(verifiedID);
                            return true;
                        }
                        break;
                    case MMIIdentificationType.Passport:
                        if (verifiedID.IssueCountry == (MMICountry)(issuedList.IndexOf(issuedIn) + 1))
                        {
                            submitData.PrimaryOccupant.Identifications.Add(verifiedID);
                            return true;
                        }
                        break;
                    case MMIIdentificationType.Medicare:
                        submitData.PrimaryOccupant.Identifications.Add(verifiedID);
                        return true;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(type));
                }
            }

            return false;
        }

        #endregion
    }
}
