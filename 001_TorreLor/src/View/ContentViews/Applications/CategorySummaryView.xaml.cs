/*
 * Renders one list cell that summarises a single application category: a header with the
 * category's name, icon, last-update text and completion state, plus up to two small grey chips
 * naming entries in that category. Binding a value to AppDetailCategory fires the static
 * property-changed callback, which calls Build whenever the new value is not null. Build clears
 * the chip grid and switches on the category Type to pick a builder. Each builder casts Category
 * to its own subtype, fills the header through BuildGenericDetails and adds chips with
 * AddSummaryFrame at grid columns 0 and 1. The named XAML elements are the shared state that every
 * build writes into.
 */
using System;
using TorreLor.Extensions;
using TorreLor.Model;
using MvvmHelpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;

namespace TorreLor.View.ContentViews.Applications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategorySummaryView : ViewCell
    {
        /// <summary>
        /// Bindable wrapper over AppDetailCategoryProperty, so the setter and a XAML binding both
        /// go through SetValue and both trigger OnPropertyChanged.
        /// </summary>
        public UserAppDetailCategory AppDetailCategory
        {
            get { return (UserAppDetailCategory)GetValue(AppDetailCategoryProperty); }
            set { SetValue(AppDetailCategoryProperty, value); }
        }
         
        /// <summary>
        /// Defaults to null and binds one way, so the cell only reads the model. The
        /// propertyChanged hook is what starts each rebuild.
        /// </summary>
        public static readonly BindableProperty AppDetailCategoryProperty =
                   BindableProperty.Create(propertyName: "AppDetailCategory",
                   returnType: typeof(UserAppDetailCategory),
                   declaringType: typeof(CategorySummaryView),
                   defaultValue: null,
                   defaultBindingMode: BindingMode.OneWay,
                   propertyChanged: OnPropertyChanged);

        public CategorySummaryView()
        {
            InitializeComponent();
        }

        private void Build()
        {
            // Build runs again each time a new category is bound, so chips from the previous
            // category must be removed first or they would stack in the same grid cells.
            gridCategoryDetailSummary.Children.Clear();

            switch (AppDetailCategory.Type)
            {
                case ApplicationCategory.Identity:
                    {
                        BuildIdentity();
                    }
                    break;
                case ApplicationCategory.FinancialProof:
                    {
                        BuildFinancial();
                    }
                    break;
                case ApplicationCategory.TenancyHistory:
                    {
                        BuildTenancyHistory();
                    }
                    break;
                case ApplicationCategory.OtherApplicants:
                    {
                        BuildOtherResidents();
                    }
                    break;
                case ApplicationCategory.EmergencyContacts:
                    {
                        BuildEmergencyContacts();

                    }
                    break;
                case ApplicationCategory.PersonalReferences:
                    {
                        BuildPersonalReferences();

                    }
                    break;
                case ApplicationCategory.Pets:
                    {
                        BuildPets();

                    }
                    break;
                case ApplicationCategory.Vehicles:
                    {
                        BuildVehicle();
                    }
                    break;
                case ApplicationCategory.EmploymentDetail:
                    {
                        BuilEmploymentDetails();
                    }
                    break;
                case ApplicationCategory.PersonalDetail:
                    {

                        // Personal detail has no entry list, so only the header is filled and the
                        // grid stays empty after the clear above.
                        var data = AppDetailCategory.Category as PersonalDetailCategory;
                        BuildGenericDetails(data.Name,data.IconURL, data.LastUpdatedUTC, data.IsCompleted);
                    }
                    break;
                case ApplicationCategory.AgentQuestions:
                    {
                        var data = AppDetailCategory.Category as AgentQuestionCategory;
                        // Passing Globals.Epoch makes BuildGenericDetails show "No updates
                        // recorded". Because isMandatory is left at its default of false, an
                        // incomplete set of agent questions shows as "Optional" rather than
                        // "Required".
                        BuildGenericDetails(data.Name, data.IconURL, Globals.Epoch, data.IsCompleted);
                    }
                    break;
                // For these two types only the grid clear applies, and the header labels keep
                // whatever text they already had.
                case ApplicationCategory.ApplicationFile:
                case ApplicationCategory.ReferenceResponse:
                    break;
            }
        }

        private void BuilEmploymentDetails()
        {
            // If Category is not an EmploymentDetailCategory, the cast yields null and nothing is
            // drawn, not even the header.
            var data = AppDetailCategory.Category as EmploymentDetailCategory;
            if (data != null)
            {
                BuildGenericDetails(data.Name, data.IconURL, data.LastUpdatedUTC, data.IsCompleted,data.IsMandatory);

                var employment = new List<EmploymentDetail>();
                if (data.EmploymentList != null)
                {
                    // Highest IDs come first and at most two are kept. For example, IDs 3, 7 and 5
                    // produce chips for 7 and then 5. A null list leaves the empty list, so no
                    // chips are added.
                    employment = data.EmploymentList.OrderByDescending(c => c.ID).Take(2).ToList();
                }  
                // The loop counter doubles as the grid column, so chips land in columns 0 and 1 in
                // the sorted order.
                int index = 0;
                foreach (var employmentDetail in employment)
                {
                    AddSummaryFrame(employmentDetail.Company, index);
                    index++;
                }
            }
        }

        private void BuildIdentity()
        {
            var data = AppDetailCategory.Category as IdentityCategory;
            if (data != null)
            {
                BuildGenericDetails(data.Name, data.IconURL, data.LastUpdatedUTC, data.IsCompleted,data.IsMandatory);

                var fileList = new List<CategoryApplicationFile>();
                if (data.IdentityFileList != null)
                {
                    // Identity files are filtered rather than sorted: the first two completed
                    // files, in list order, become chips. Incomplete uploads are never shown.
                    fileList = data.IdentityFileList.Where(f => f.IsCompleted).Take(2).ToList();
                }
               
                int index = 0;
                foreach (var file in fileList)
                {
                    AddSummaryFrame(file.Title, index);
                    index++;
                }
            }
        }

        private void BuildFinancial()
        {
            var data = AppDetailCategory.Category as FinancialCategory;
            if (data != null)
            {
                BuildGenericDetails(data.Name, data.IconURL, data.LastUpdatedUTC, data.IsCompleted,data.IsMandatory);

                var fileList = new List<CategoryApplicationFile>();
                if (data.FinancialFileList != null)
                {
                    // Same rule as identity: the first two completed financial files in their
                    // existing order.
                    fileList = data.FinancialFileList.Where(f => f.IsCompleted).Take(2).ToList();
                }
               
                int index = 0;
                foreach (var file in fileList)
                {
                    AddSummaryFrame(file.Title, index);
                    index++;
                } 
            }
        }

        private void BuildTenancyHistory()
        {
            var data = AppDetailCategory.Category as TenancyHistoryCategory;
            if (data != null)
            {
                BuildGenericDetails(data.Name, data.IconURL, data.LastUpdatedUTC, data.IsCompleted,data.IsMandatory);

                var tenancyList = new List<TenancyHistory>();
                if (data.TenancyHistoryList != null)
                {
                    // The two tenancy records with the largest IDs are kept, and each chip shows
                    // the record's address.
                    tenancyList = data.TenancyHistoryList.OrderByDescending(h => h.ID).Take(2).ToList();
                }

                int index = 0;
                foreach (var tenancyHistory in tenancyList)
                {
                    AddSummaryFrame(tenancyHistory.Address, index);
                    index++;
                }
            }
            
        }

        private void BuildOtherResidents()
        {
            var data = AppDetailCategory.Category as OtherApplicantsCategory;
            if (data != null)
            {
                BuildGenericDetails(data.Name, data.IconURL, data.LastUpdatedUTC, data.IsCompleted,data.IsMandatory);

                var contactList = new List<ApplicationContact>();
                if (data.ApplicantList != null)
                {
                    // The chip text is the first and last name joined by a space. A null part
                    // interpolates as empty, leaving just the other name with a stray space.
                    contactList = data.ApplicantList.OrderByDescending(c => c.ID).Take(2).ToList();
                }

                int index = 0;
                foreach (var contactDetail in contactList)
                {
                    AddSummaryFrame($"{contactDetail.FirstName} {contactDetail.LastName}", index);
                    index++;
                }
            }
        }

        private void BuildEmergencyContacts()
        {
            var data = AppDetailCategory.Category as EmergencyContactsCategory;
            if (data != null)
            {
                BuildGenericDetails(data.Name, data.IconURL, data.LastUpdatedUTC, data.IsCompleted,data.IsMandatory);

                var contactList = new List<ApplicationContact>();
                if (data.ContactList != null)
                {
                    // Emergency contacts follow the same rule as other applicants: the two largest
                    // IDs, shown by full name.
                    contactList = data.ContactList.OrderByDescending(c => c.ID).Take(2).ToList();
                }

                int index = 0;
                foreach (var contactDetail in contactList)
                {
                    AddSummaryFrame($"{contactDetail.FirstName} {contactDetail.LastName}", index);
                    index++;
                }
            }
        }

        private void BuildPersonalReferences()
        {
            var data = AppDetailCategory.Category as ReferencesCategory;
            if (data != null)
            {
                BuildGenericDetails(data.Name, data.IconURL, data.LastUpdatedUTC, data.IsCompleted,data.IsMandatory);

                var contactList = new List<ApplicationContact>();
                if (data.ContactList != null)
                {
                    // References use the identical top-two-by-ID rule and name format.
                    contactList = data.ContactList.OrderByDescending(c => c.ID).Take(2).ToList();
                } 

                int index = 0;
                foreach (var contactDetail in contactList)
                {
                    AddSummaryFrame($"{contactDetail.FirstName} {contactDetail.LastName}", index);
                    index++;
                }
            }
        }

        private void BuildPets()
        {
            var data = AppDetailCategory.Category as PetsCategory;
            if (data != null)
            {
                BuildGenericDetails(data.Name, data.IconURL, data.LastUpdatedUTC, data.IsCompleted,data.IsMandatory);

                var petsList = new List<Pet>();
                if (data.PetList != null)
                {
                    // The chip shows the pet's name for the two pets with the largest IDs.
                    petsList = data.PetList.OrderByDescending(p => p.ID).Take(2).ToList();
                }

                int index = 0;
                foreach (var pet in petsList)
                {
                    AddSummaryFrame(pet.Name, index);
                    index++;
                }
            }
        }

        private void BuildVehicle()
        {
            // This builder alone catches exceptions. Any failure is logged by message only, and
            // the build stops there, so a chip already added before the failure stays in the grid.
            try
            {
                var data = AppDetailCategory.Category as VehicleCategory;
                if (data != null)
                {
                    BuildGenericDetails(data.Name, data.IconURL, data.LastUpdatedUTC, data.IsCompleted,data.IsMandatory);

                    var vehicleList = new List<VehicleModel>();
                    if (data.VehicleList != null)
                    {
                        vehicleList = data.VehicleList.OrderByDescending(v => v.ID).Take(2).ToList();
                    }

                    int index = 0;
                    foreach (var vehicle in vehicleList)
                    {
                        // The vehicle registration is the chip text. It may be cut off with an
                        // ellipsis, since the label truncates at the tail.
                        AddSummaryFrame(vehicle.Registration, index);
                        index++;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(CategorySummaryView), nameof(BuildVehicle), ex.Message);
            } 

        }

        /// <summary>
        /// Fills the header shared by all categories. The date text is derived from lastUpdatedUTC,
        /// and the status text, colour and icon come from the isCompleted and isMandatory flags.
        /// Optional categories rely on isMandatory defaulting to false.
        /// </summary>
        private void BuildGenericDetails(string name, string iconURL, DateTime lastUpdatedUTC, bool isCompleted, bool isMandatory = false)
        {
            lblCategoryName.Text = name;
            imgCategoryIcon.Source = iconURL;

            string dateLabel = "No updates recorded";
            // Globals.Epoch acts as the "never updated" marker. Any other value is converted from
            // UTC to device local time before it is formatted.
            if (lastUpdatedUTC != Globals.Epoch)
            {
                // The invariant culture fixes the pattern regardless of device locale. The day has
                // no leading zero and the month and year have two digits, so the fifth of March
                // shows as 5/03 followed by the two-digit year.
                dateLabel = $"Last Updated {lastUpdatedUTC.ToLocalTime().ToString("d/MM/yy", CultureInfo.InvariantCulture)}";
            }
             
            lblCategorySubtitle.Text = dateLabel;

            Color labelColor;
            // Three outcomes. Incomplete and mandatory gives grey "Required" with incomplete.png.
            // Complete gives maroon "Complete" with the filled tick, whether mandatory or not.
            // Incomplete and optional gives grey "Optional" with the grey outline circle. The
            // single & evaluates both bools, which gives the same result as && here.
            if (!isCompleted & isMandatory)
            {
                lblProgressState.Text = "Required";
                labelColor = Colors.Grey;

                imgProgressState.Source = "incomplete.png";
            }
            else
            {
                lblProgressState.Text = isCompleted ? "Complete" : "Optional";
                labelColor = isCompleted ? Color.Maroon : Colors.Grey;

                imgProgressState.Source =  isCompleted ?  "tick_circle_filled_maroon.png" : "circle_grey_outline.png";
            }

            // The outline background is set on every build, so a recycled cell always ends up
            // white.
            frOutline.BackgroundColor = Color.White;
            lblProgressState.TextColor = labelColor;
        }


        /// <summary>
        /// Builds one rounded grey chip holding a small, centred, tail-truncated label and places
        /// it in row 0 at the given column. Callers pass 0 or 1.
        /// </summary>
        private void AddSummaryFrame(string frameLabel,int column)
        {
            var frame = new Frame()
            {
                BackgroundColor = Colors.LightGrey,
                CornerRadius = 12.0f,
                Margin = new Thickness(5,0,5,0),
                Padding = new Thickness(6,1),
                HasShadow = false,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var valueLabel = new Label()
            {
                Text = frameLabel,
                TextColor = Colors.DarkGrey,
                FontSize = 8,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            frame.Content = valueLabel;
            // Children.Add(view, left, top) places the frame at the given column in row 0.
            gridCategoryDetailSummary.Children.Add(frame, column,0);
        }

        /// <summary>
        /// This callback is static because BindableProperty.Create needs a static delegate, so it
        /// casts the bindable back to the cell. A null value skips Build, leaving the previous
        /// header and chips on screen.
        /// </summary>
        private static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != null)
                ((CategorySummaryView)bindable).Build();
        }
    }
}
