/*
 * Holds one contact attached to an application: name, email, phone numbers, relationship and how
 * long the contact has been known. Email, Mobile, Phone and Relationship raise PropertyChanged on
 * every set, even when the value is unchanged. The other properties do not notify. CompleteName is
 * computed on each read and raises no notification of its own, so a change to FirstName or
 * LastName is not announced for it.
 */
namespace TorreLor.Model
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public class ApplicationContact : INotifyPropertyChanged
    {
        public ApplicationContact()
        {
        }

        public int ID { get; set; }

        public Guid UserID { get; set; }

        public ApplicationCategory Category { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        string email;

        public string Email
        {
            get
            {
                return email;
            }

            set
            {
                email = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The backing fields for Mobile, Phone and Relationship are public, so writing a field
        /// directly skips the change notification that the property setter raises.
        /// </summary>
        public string mobile;

        public string Mobile
        {
            get
            {
                return mobile;
            }

            set
            {
                mobile = value;
                OnPropertyChanged();
            }
        }

        public string phone;

        public string Phone
        {
            get
            {
                return phone;
            }

            set
            {
                phone = value;
                OnPropertyChanged();
            }
        }

        public string relationship;

        public string Relationship
        {
            get
            {
                return relationship;
            }

            set
            {
                relationship = value;
                OnPropertyChanged();
            }
        }

        public string YearsKnown { get; set; }

        /// <summary>
        /// LastUpdatedUTC starts at a fixed early default rather than DateTime.MinValue, with an
        /// Unspecified Kind.
        /// </summary>
        public DateTime LastUpdatedUTC { get; set; } = new DateTime(2000, 1, 1);

        #region Calculated fields.

        public string CompleteName
        {
            get
            {
                // A null name part concatenates as an empty string, so with both parts null the
                // result is a single space.
                return FirstName + " " + LastName;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
