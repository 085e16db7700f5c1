/*
 * Holds the display state for a property image card: the property, its like state, status text and
 * colour, visibility toggles, an animation switch and the card's commands. The like state setter
 * is the only member with logic: it ignores repeated values and hides the like button once the
 * property is marked deleted.
 */
using TorreLor.Model;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorreLor.ViewModel.ContentViews
{
    public partial class PropertyImageViewViewModel : BaseViewModel
    {
        /// <summary>
        /// The like, hide and status elements and the animation all start enabled, so a card shows
        /// everything until something turns it off.
        /// </summary>
        private bool isLikeVisible = true;
        private bool isHideVisible = true;
        private bool isStatusVisible = true;
        private bool animationEnabled = true;
        private PropertyModel property;
        private LikeState propertyLikeState;
        private string statusLabel;
        private Command updateLikeStateCommand;
        private Command openVideoTourCommand;

        public PropertyModel Property
        {
            get { return property; }
            set
            {
                property = value;
                NotifyPropertyChanged("Property");
            }
        }

        /// <summary>
        /// Property must be set before a different like state is assigned, because the setter reads
        /// property.Deleted. Assigning the same value raises no notification.
        /// </summary>
        public LikeState PropertyLikeState
        {
            get { return propertyLikeState; }
            set
            {
                if (propertyLikeState != value)
                {
                    // This setter only ever hides the like button and never shows it again.
                    if (property.Deleted) IsLikeVisible = false;
                    propertyLikeState = value;
                    NotifyPropertyChanged("PropertyLikeState");
                }
            }
        }

        public Color StatusBackgroundColor
        {
            get
            {
                return statusBackgroundColor;
            }
            set
            {
                statusBackgroundColor = value;
                NotifyPropertyChanged("StatusBackgroundColor");
            }
        }

        public string StatusLabel
        {
            get { return statusLabel; }
            set
            {
                statusLabel = value;
                NotifyPropertyChanged("StatusLabel");
            }
        }


        /// <summary>
        /// Both commands notify on change, so a command swapped in after binding still reaches the
        /// view.
        /// </summary>
        public Command UpdateLikeStateCommand
        {
            get { return updateLikeStateCommand; }
            set
            {
                updateLikeStateCommand = value;
                NotifyPropertyChanged("UpdateLikeStateCommand");
            }
        }

        public Command OpenVideoTourCommand
        {
            get { return openVideoTourCommand; }
            set
            {
                openVideoTourCommand = value;
                NotifyPropertyChanged("OpenVideoTourCommand");
            }
        }

        /// <summary>
        /// These auto-properties raise no change notice, so they must be set before the view binds
        /// to read them.
        /// </summary>
        public ICommand UpdateHidePropertyCommand { get; set; }
        public ICommand PropertyImageClick { get; set; }

        public bool IsLikeVisible
        {
            get {
                return isLikeVisible;
            }
            set
            {
                isLikeVisible = value;
                NotifyPropertyChanged("IsLikeVisible");
            }
        }
        public bool IsHideVisible
        {
            get { return isHideVisible; }
            set
            {
                isHideVisible = value;
                NotifyPropertyChanged("IsHideVisible");
            }
        }
        public bool IsStatusVisible
        {
            get
            {
                return isStatusVisible;
            }
            set
            {
                isStatusVisible = value;
                NotifyPropertyChanged("IsStatusVisible");
            }
        }

        public bool AnimationEnabled
        {
            get {
                return animationEnabled;
            }
            set
            {
                animationEnabled = value;
                NotifyPropertyChanged("AnimationEnabled");
            }
        }
    }
}
