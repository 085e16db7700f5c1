using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TorreLor.Model;
using TorreLor.Services;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Property
{
    /// <summary>
    /// Writes a message to the listing's agent and sends it; when AddUpdateEnquiry is set the
    /// server also adds or updates the renter's enquiry on the listing and returns its ID.
    /// </summary>
    public class ContactAgentPageViewModel : BaseNavigationPageViewModel
    {
        #region Fields

        private PropertyModel property;
        private bool addUpdateEnquiry;
        private string agentMessage;
        private bool callingAgent;
        private bool sendingMessage;
        private bool showMovedToMyProperties;

        #endregion

        #region Property

        public PropertyModel Property
        {
            get { return property; }
            set
            {
                property = value;
                NotifyPropertyChanged(nameof(Property));
            }
        }

        public bool AddUpdateEnquiry
        {
            get { return addUpdateEnquiry; }
            set
            {
                addUpdateEnquiry = value;
                NotifyPropertyChanged(nameof(AddUpdateEnquiry));
            }
        }

        public string AgentMessage
        {
            get { return agentMessage; }
            set
            {
                agentMessage = value;
                NotifyPropertyChanged(nameof(AgentMessage));
            }
        }

        /// <summary>
        /// True when the agent has a phone number, so the call row is shown.
        /// </summary>
        public bool CallingAgent
        {
            get { return callingAgent; }
            set
            {
                callingAgent = value;
                NotifyPropertyChanged(nameof(CallingAgent));
            }
        }

        /// <summary>
        /// The agent replies to the e-mail address in the renter's profile.
        /// </summary>
        public string UserEmail => App.User?.Email;

        public bool SendingMessage
        {
            get { return sendingMessage; }
            set
            {
                sendingMessage = value;
                NotifyPropertyChanged(nameof(SendingMessage));
            }
        }

        public bool ShowMovedToMyProperties
        {
            get { return showMovedToMyProperties; }
            set
            {
                showMovedToMyProperties = value;
                NotifyPropertyChanged(nameof(ShowMovedToMyProperties));
            }
        }

        #endregion

        #region Constructor

        public ContactAgentPageViewModel(BindableObject page) : base(page) { }

        #endregion

        #region Methods

        /// <summary>
        /// Sends the message; returns the ID of the enquiry the server added or updated, or 0 when
        /// none was stored or the send failed.
        /// </summary>
        public async Task<int> SendAgentContact()
        {
            var result = 0;
            try
            {
                var data = JsonConvert.SerializeObject(new
                {
                    PropertyID = Property.ID,
                    Message = AgentMessage,
                    AddUpdateEnquiry
                });
                result = await RemoteDataService.Instance.HttpPost<int>("api/Enquiry/ContactAgent", data);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            return result;
        }

        #endregion
    }
}
