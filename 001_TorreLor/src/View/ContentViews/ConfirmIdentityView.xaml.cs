/*
 * Code-behind for an identity-confirmation form whose entered values live in a view model created
 * here and set as its binding context. Callers use the getter methods to read the user's entries,
 * turning list selections into enum values or a date, and use PopulateIdentification or ResetForm
 * to write into the form. Taps on framed areas open the pickers inside them, and leaving the
 * expiry date picker copies its date back into that picker's nullable date.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmIdentityView : ContentView
    {
        public void SetOnInformationChange(Action onInformationChange)
        {
            vm.OnInformationChange = onInformationChange;
        }
        
        /// <summary>
        /// Owned by this view for its whole life and shared by every getter and populate method.
        /// </summary>
        private TorreLor.ViewModel.ContentViews.ConfirmIdentityViewViewModel vm;
        
        public ConfirmIdentityView()
        {
            // The binding context is set before InitializeComponent, so the XAML bindings resolve
            // against this view model when they are created.
            vm = new ViewModel.ContentViews.ConfirmIdentityViewViewModel();
            BindingContext = vm;
            
            InitializeComponent();
            // Runs after InitializeComponent because the named frames and pickers exist only from
            // then on.
            AddGestures();
        }

        public bool HasMandatoryFields()
        {
            return vm.HasMandatoryFields;
        }

        public Model.MMIIdentificationType GetIdTypeIndex()
        {
            // The enum value is the selected item's list position plus one, so the third entry
            // (index 2) gives 3. An item not in the list gives -1 + 1 = 0.
            return (Model.MMIIdentificationType)(vm.IdTypeList.IndexOf(vm.IdType)+1);
        }

        public string GetIdNumber()
        {
            return vm.IdNumber;
        }
        
        public string GetIssuedInIndex()
        {
            return vm.IssuedIn;
        }
        
        public List<String> GetIssuedList()
        {
            return vm.IssuedList;
        }

        public DateTime GetExpiry()
        {
            // A green card is read from separate month and year pickers only when the ID type is
            // the third list entry. The month is its position plus one and the day is always 1, so
            // the month at index 4 with year string "30" gives month 5, year 30, day 1.
            if (vm.MedicareCardColour == "Green" && vm.IdTypeList.IndexOf(vm.IdType)+1 == 3)
            {
                return new DateTime(Convert.ToInt32(vm.YearExpiry), vm.MonthNameList.IndexOf(vm.MonthExpiry)+1, 1);
            }
            
            // Casting a null nullable DateTime throws InvalidOperationException.
            return (DateTime)vm.Expiry;
        }

        public string GetFirstName()
        {
            return vm.FirstName;
        }

        public string GetMiddleName()
        {
            return vm.MiddleName;
        }

        public string GetLastName()
        {
            return vm.LastName;
        }

        public string GetRefNumber()
        {
            return vm.RefNumber;
        }

        public Model.MedicareCardColour GetMedicareCardColour()
        {
            // Same position-plus-one mapping as the ID type, so a colour not in the list gives 0.
            return (Model.MedicareCardColour)(vm.MedicareCardColourList.IndexOf(vm.MedicareCardColour)+1);
        }

        public void PopulateIdentification(Model.MMIOccupant occupant)
        {
            // Only the first identification is read, and an empty list throws here.
            Model.MMIIdentification id = occupant.Identifications[0];
            
            vm.IdType = Model.Enumerations.GetDisplayString(id.Type);
            vm.FirstName = occupant.FirstName;
            vm.LastName = occupant.LastName;
            vm.IdNumber = id.IDNumber;
            dpExpiry.NullableDate = id.ExpiryDate;

            // IssuedIn is assigned 250 ms later in a timer callback, not with the other fields.
            // Returning false stops the timer, so the callback runs once.
            Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                switch (id.Type)
                {
                    case Model.MMIIdentificationType.Licence:
                    {
                        vm.IssuedIn = id.IssueState.ToString();
                        break;
                    }
                    case Model.MMIIdentificationType.Passport:
                    {
                        Model.MMICountry issueCountry = id.IssueCountry;
                        // On UWP the enum member name is shown. Elsewhere, reflection reads the
                        // Name of the DisplayAttribute on that enum field, which throws if the
                        // attribute is absent.
                        if (Services.DeviceInfoService.IsUWP)
                        {
                            vm.IssuedIn = issueCountry.ToString();
                        }
                        else
                        {
                            vm.IssuedIn = issueCountry.GetType().GetRuntimeField(issueCountry.ToString()).GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>().Name;
                        }
                        break;
                    }
                    case Model.MMIIdentificationType.Medicare:
                    {
                        // Medicare cards have no issuing place, so IssuedIn is left unchanged.
                        break;
                    }
                    default:
                    {
                        // The exception is thrown inside the timer callback, not in
                        // PopulateIdentification's caller.
                        throw new NotImplementedException();
                    }
                }
                
                return false;
            });
        }
        
        public void PopulateIdentification(String firstName, String lastName)
        {
            vm.FirstName = firstName;
            vm.LastName = lastName;
        }

        public void ResetForm()
        {
            vm.ResetForm();
        }
        
        /// <summary>
        /// Each frame acts as a larger tap target, and focusing the picker inside it opens that
        /// picker's list or calendar. Focus is dispatched to the main thread because it changes the
        /// UI.
        /// </summary>
        private void AddGestures()
        {
            frIdType.GestureRecognizers.Add(new TapGestureRecognizer                // Open ID Type List
            {
                Command = new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        bpIdType.Focus();
                    });
                })
            });
            
            frMedicareCardColour.GestureRecognizers.Add(new TapGestureRecognizer    // Open MC Colour List
            {
                Command = new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        bpMedicareCardColour.Focus();
                    });
                })
            });
            
            frIssuedIn.GestureRecognizers.Add(new TapGestureRecognizer              // Open Issued In List
            {
                Command = new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        bpIssuedIn.Focus();
                    });
                })
            });
            
            frExpiry.GestureRecognizers.Add(new TapGestureRecognizer                // Open Date Picker
            {
                Command = new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        dpExpiry.Focus();
                    });
                })
            });
            
            frMonthExpiry.GestureRecognizers.Add(new TapGestureRecognizer           // Open MMC Expiry Month List
            {
                Command = new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        bpMonthExpiry.Focus();
                    });
                })
            });
            
            frYearExpiry.GestureRecognizers.Add(new TapGestureRecognizer            // Open MMC Expiry Year List
            {
                Command = new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        bpYearExpiry.Focus();
                    });
                })
            });
        }
        
        private void dpExpiry_Unfocused(object sender, FocusEventArgs e)
        {
            // The sender is assumed to be a CustomDatePicker. Its chosen Date is copied into
            // NullableDate whenever the picker loses focus.
            dpExpiry.NullableDate = ((CustomRenderers.CustomDatePicker)sender).Date;
        }
    }
}
