/*
 * Holds the five parts of an address being edited, and HasMandatoryFields reports whether all of
 * them are filled. Each setter acts only on a real change: it raises its own event, refreshes
 * HasMandatoryFields, then calls OnAddressInformationChange so a host view can react to every
 * edit. State is free text here, and StateList only supplies the choices.
 */
using System;
using System.Linq;
using TorreLor.Model;

namespace TorreLor.ViewModel.ContentViews
{
    class EditAddressViewViewModel : BaseViewModel
    {
        private string streetNumber;
        public string StreetNumber
        {
            get { return streetNumber; }
            set
            {
                if (streetNumber != value)
                {
                    streetNumber = value;
                    NotifyPropertyChanged(nameof(StreetNumber));
                    NotifyPropertyChanged(nameof(HasMandatoryFields));
                    OnAddressInformationChange?.Invoke();
                }
            }
        }

        private string streetName;
        public string StreetName
        {
            get { return streetName; }
            set
            {
                if (streetName != value)
                {
                    streetName = value;
                    NotifyPropertyChanged(nameof(StreetName));
                    NotifyPropertyChanged(nameof(HasMandatoryFields));
                    OnAddressInformationChange?.Invoke();
                }
            }
        }

        private string suburb;
        public string Suburb
        {
            get { return suburb; }
            set
            {
                if (suburb != value)
                {
                    suburb = value;
                    NotifyPropertyChanged(nameof(Suburb));
                    NotifyPropertyChanged(nameof(HasMandatoryFields));
                    OnAddressInformationChange?.Invoke();
                }
            }
        }

        private string postcode;
        public string Postcode
        {
            get { return postcode; }
            set
            {
                if (postcode != value)
                {
                    postcode = value;
                    NotifyPropertyChanged(nameof(Postcode));
                    NotifyPropertyChanged(nameof(HasMandatoryFields));
                    OnAddressInformationChange?.Invoke();
                }
            }
        }
        /// <summary>
        /// State choices are the MMIState names without the first declared one, fixed when the
        /// object is built.
        /// </summary>
        private string[] states = Enum.GetNames(typeof(MMIState)).Cast<string>().Skip(1).ToArray();

        public System.Collections.Generic.List<string> StateList
        {
            get
            {
                return states.ToList();
            }
        }

        private string state;
        public string State
        {
            get { return state; }
            set
            {
                if (state != value)
                {
                    state = value;
                    NotifyPropertyChanged(nameof(State));
                    NotifyPropertyChanged(nameof(HasMandatoryFields));
                    OnAddressInformationChange?.Invoke();
                }
            }
        }

        public bool HasMandatoryFields
        {
            get
            {
                // A field counts as filled when it is non-null and has at least one character, so
                // a value made only of spaces passes; the result is true only when all five pass.
                bool sn = (streetNumber != null && streetNumber.Length > 0);
                bool strn = (streetName != null && streetName.Length > 0);
                bool sb = (suburb != null && suburb.Length > 0);
                bool p = (postcode != null && postcode.Length > 0);
                bool s = (state != null && state.Length > 0);

                return sn && strn && sb && p && s;
            }
        }
        /// <summary>
        /// Null until a host assigns it; invoked only after a setter's property events have been
        /// raised.
        /// </summary>
        public Action OnAddressInformationChange { get; set; }

    }
}
