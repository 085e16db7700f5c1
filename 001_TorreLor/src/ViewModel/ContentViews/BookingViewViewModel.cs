/*
 * Backs a booking view for one property. GetAvailableTimesFromServer loads the agent's offered
 * days and times along with any existing enquiry and inspection. SubmitBookingRequestToServer
 * sends the chosen slot and message, and the two prequal methods load qualifying questions for one
 * or several agents. Property must be set before any server call, because each reads Property.ID
 * or Property.Agent.ID. The fetch fills BookingResponse, AvailableDays and the Selected* values,
 * and the submit reads SelectedItem, EnquiryID and InspectionID back out, so IDs returned by one
 * call feed the next. Processing is true while a submit runs.
 */
using TorreLor.Model;
using TorreLor.Services;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using System.Linq;
using TorreLor.Extensions;

namespace TorreLor.ViewModel.ContentViews
{
    public class BookingViewViewModel : BaseViewModel
    {
        /// <summary>
        /// Label for the booking action: "Request … times" (plural) when PrequalRequestType is
        /// AdviseWhenTimes, otherwise "Book … time", with Culture.Inspection lower-cased in the
        /// middle. It has no backing field and is recomputed on every read.
        /// </summary>
        public string BookingTimeMessage
        {
            get
            {
                if (PrequalRequestType == RequestType.AdviseWhenTimes)
                {
                    return (PreferencesService.Country == Country.Scotland ? "Request " : "Request ") + Culture.Inspection.ToLower() + " times";
                }
                else
                {
                    return (PreferencesService.Country == Country.Scotland ? "Book " : "Book ") + Culture.Inspection.ToLower() + " time";
                }
            }
        }

        private bool loadingTimes;
        public bool LoadingTimes
        {
            get { return loadingTimes; }
            set
            {
                loadingTimes = value;
                NotifyPropertyChanged("LoadingTimes");
            }
        }

        private RequestType prequalRequestType;
        public RequestType PrequalRequestType
        {
            get { return prequalRequestType; }
            set
            {
                prequalRequestType = value;
                NotifyPropertyChanged("PrequalRequestType");
                // BookingTimeMessage is derived from PrequalRequestType, so bindings to it refresh
                // only because of this extra notification.
                NotifyPropertyChanged("BookingTimeMessage");
            }
        }

        private bool processing;
        public bool Processing
        {
            get { return processing; }
            set
            {
                processing = value;
                NotifyPropertyChanged("Processing");
            }
        }
        private bool loadingQuestions;
        public bool LoadingQuestions
        {
            get { return loadingQuestions; }
            set
            {
                loadingQuestions = value;
                NotifyPropertyChanged("LoadingQuestions");
            }
        }

        private PropertyModel property;
        public PropertyModel Property
        {
            get { return property; }
            set
            {
                property = value;
                NotifyPropertyChanged("Property");
            }
        }

        private string firstName;
        public string FirstName
        {
            get { return firstName; }
            set
            {
                firstName = value;
                NotifyPropertyChanged("FirstName");
            }
        }

        private string lastName;
        public string LastName
        {
            get { return lastName; }
            set
            {
                lastName = value;
                NotifyPropertyChanged("LastName");
            }
        }

        private string email;
        public string Email
        {
            get { return email; }
            set
            {
                email = value;
                NotifyPropertyChanged("Email");
            }
        }

        private string message;
        public string Message
        {
            get { return message; }
            set
            {
                // Unlike most setters in this class, Message raises its event only when the text
                // actually changes.
                if (message != value)
                {
                    message = value;
                    NotifyPropertyChanged("Message");
                }
            }
        }

        private int enquiryID;
        public int EnquiryID
        {
            get { return enquiryID; }
            set
            {
                enquiryID = value;
                NotifyPropertyChanged("EnquiryID");
            }
        }
        /// <summary>
        /// Set only by SubmitBookingRequestToServer after an Ok response, to the EnquiryID that
        /// request carried, so the previous enquiry can be compared with the returned one.
        /// </summary>
        public int OldEnquiryID { get; private set; }

        private InspectionStatus inspectionStatus;
        public InspectionStatus InspectionStatus
        {
            get { return inspectionStatus; }
            set
            {
                inspectionStatus = value;
                NotifyPropertyChanged("InspectionStatus");
            }
        }

        private int inspectionID;
        public int InspectionID
        {
            get { return inspectionID; }
            set
            {
                inspectionID = value;
                NotifyPropertyChanged("InspectionID");
            }
        }

        /// <summary>
        /// Set alongside OldEnquiryID after an Ok submit, to the InspectionID that was sent; the
        /// event fires only on a real change.
        /// </summary>
        private int oldInspectionID;
        public int OldInspectionID
        {
            get { return oldInspectionID; }
            set
            {
                if (oldInspectionID != value)
                {
                    oldInspectionID = value;
                    NotifyPropertyChanged("OldInspectionID");
                }
            }
        }

        private DateTime inspectionDate;
        public DateTime InspectionDate
        {
            get { return inspectionDate; }
            set
            {
                inspectionDate = value;
                NotifyPropertyChanged("InspectionDate");
            }
        }

        private List<AvailableDayModel> availableDays;
        public List<AvailableDayModel> AvailableDays
        {
            get { return availableDays; }
            set
            {
                availableDays = value;
                NotifyPropertyChanged("AvailableDays");
            }

        }

        private DateTime selectedDay;
        public DateTime SelectedDay
        {
            get { return selectedDay; }
            set
            {
                selectedDay = value;
                NotifyPropertyChanged("SelectedDay");
            }

        }

        private DateTime selectedTime;
        public DateTime SelectedTime
        {
            get { return selectedTime; }
            set
            {
                selectedTime = value;
                NotifyPropertyChanged("SelectedTime");
            }
        }

        /// <summary>
        /// The slot whose StartDayTimeUTC and StartDayTime are sent on submit. It raises no change
        /// event, and while it is null the submit sends Globals.Epoch for both times.
        /// </summary>
        public InspectionTimeModel SelectedItem { get; set; }

        private BookingResponse bookingResponse;
        public BookingResponse BookingResponse
        {
            get { return bookingResponse; }
            set
            {
                bookingResponse = value;
                NotifyPropertyChanged("BookingResponse");
            }
        }

        private List<MultiplePreQualificationQuestion> multipleQuestions;
        public List<MultiplePreQualificationQuestion> MultipleQuestions
        {
            get { return multipleQuestions; }
            set
            {
                multipleQuestions = value;
                NotifyPropertyChanged("MultipleQuestions");
            }
        }

        public Color SelectBackgroundAndBorderColor
        {
            get
            {
                // Reads the SecondaryColor resource as an OnPlatform<Color> and takes the value of
                // its first platform entry, falling back to orange when the key is absent; nothing
                // is cached, so each read looks the resource up again.
                var color = Application.Current.Resources.TryGetValue("SecondaryColor", out var temp)
                    ? (Color)((OnPlatform<Color>)temp).Platforms.FirstOrDefault().Value
                    : Color.Orange;
                return color;
            }
        }
        


        /// <summary>
        /// Seeds the contact fields from App.User, leaving them null when there is no user. Every
        /// list and the response start as empty objects, so bindings see no null before the first
        /// fetch.
        /// </summary>
        public BookingViewViewModel()
        {
            FirstName = App.User?.FirstName;
            LastName = App.User?.LastName;
            Email = App.User?.Email;
            AvailableDays = new List<AvailableDayModel>();
            PrequalQuestions = new List<PreQualificationQuestion>();
            MultipleQuestions = new List<MultiplePreQualificationQuestion>();
            BookingResponse = new BookingResponse();
        }

        private List<PreQualificationQuestion> prequalQuestions;
        public List<PreQualificationQuestion> PrequalQuestions
        {
            get { return prequalQuestions; }
            set
            {
                prequalQuestions = value;
                NotifyPropertyChanged("PrequalQuestions");
            }
        }
        public async Task GetAvailableTimesFromServer()
        {
            try
            {
                // Property must already be set; a null Property throws here and ends in the catch
                // below.
                var agentTimes = await App.BookingService.GetTimes(Property.ID);
                // A null reply returns early and leaves all earlier state in place.
                if (agentTimes == null)
                {
                    return;
                }
                if (agentTimes.AvailableDays?.Count > 0)
                {
                    // Days with no times are dropped, so the first remaining day has a slot to
                    // preselect. The guard skips RemoveAll when the list is null or empty.
                    agentTimes.AvailableDays.RemoveAll(d => d.AvailableTimes == null || d.AvailableTimes.Count == 0);
                }

                BookingResponse = agentTimes;
                AvailableDays = BookingResponse.AvailableDays;
                // The default selection is the earliest listed slot. For days [D1 with times T1,
                // T2; D2 …], SelectedDay becomes D1, SelectedTime becomes T1.StartDayTime, and
                // SelectedItem becomes T1.
                if (BookingResponse.AvailableDays.Count > 0)
                {
                    var result = BookingResponse.AvailableDays[0];

                    SelectedDay = result.AvailableDay;

                    if (result.AvailableTimes.Count > 0)
                    {
                        SelectedTime = result.AvailableTimes[0].StartDayTime;
                        SelectedItem = result.AvailableTimes[0];
                    }
                }
                EnquiryID = BookingResponse.EnquiryID;
                InspectionStatus = BookingResponse.InspectionStatus;
                InspectionID = BookingResponse.InspectionID;
                InspectionDate = BookingResponse.InspectionDateTime;
                // The UTC form is kept for the test below so it compares against DateTime.UtcNow
                // rather than local time.
                var inspectionDateUTC = BookingResponse.InspectionDateTimeUTC;

                // An existing future inspection below ConfirmationRequired overrides the default
                // first-slot choice.
                if (InspectionID > 0 && inspectionDateUTC > DateTime.UtcNow && InspectionStatus < InspectionStatus.ConfirmationRequired)
                {
                    SelectedDay = BookingResponse.InspectionDateTime.Date;
                    SelectedTime = BookingResponse.InspectionDateTime;
                    // This SelectedItem is a new object built from the response, not one of the
                    // slot instances in AvailableDays.
                    SelectedItem = new InspectionTimeModel { StartDayTimeUTC = inspectionDateUTC, StartDayTime = BookingResponse.InspectionDateTime };
                }
            }
            catch (Exception e)
            {
                // Property may itself be what failed, so 0 is logged in place of its ID.
                var propID = Property == null ? 0 : Property.ID;
                Logger.LogError(GetType().Name, "GetTimesFromServer PropertyID: " + propID, e);
            }
        }

        /// <summary>
        /// Sends the chosen slot and returns the server's response. It returns null when the
        /// service returns null or anything throws. Processing is set false on each of the three
        /// exit paths.
        /// </summary>
        public async Task<BookingResponse> SubmitBookingRequestToServer(RequestType requestType)
        {
            try
            {
                Processing = true;
                var request = new BookingRequest
                {
                    RequestType = requestType,
                    PropertyID = Property.ID,
                    EnquiryID = EnquiryID,
                    InspectionID = InspectionID,
                    InspectionDateTimeUTC = SelectedItem != null ? SelectedItem.StartDayTimeUTC : Globals.Epoch,
                    InspectionDateTime = SelectedItem != null ? SelectedItem.StartDayTime : Globals.Epoch,
                    Message = Message == null ? "" : Message
                };
                var result = await App.BookingService.SubmitBooking(request);
                if (result == null)
                {
                    Processing = false;
                    return null;
                }
                BookingResponse = result;
                // Only an Ok response moves the IDs: the IDs just sent go into OldInspectionID and
                // OldEnquiryID, then are replaced by the server's InspectionID and inspection
                // date.
                if (BookingResponse.Status == ResponseStatus.Ok)
                {
                    OldInspectionID = request.InspectionID;
                    OldEnquiryID = request.EnquiryID;
                    InspectionID = BookingResponse.InspectionID;
                    InspectionDate = BookingResponse.InspectionDateTime;
                }
                // EnquiryID and AvailableDays are taken from every non-null response, whether its
                // status is Ok or not.
                EnquiryID = BookingResponse.EnquiryID;
                AvailableDays = BookingResponse.AvailableDays;
                Processing = false;
                return BookingResponse;
            }
            catch (Exception e)
            {
                Logger.LogError(GetType().Name, "SubmitBookingRequestToServer", e);
                Processing = false;
                return null;
            }

        }

        /// <summary>
        /// Copies the edited name and email onto App.User, with names trimmed and email as typed,
        /// then persists through UserService. Any exception, such as from a null name or user, is
        /// logged and not rethrown.
        /// </summary>
        public async Task SaveUser()
        {
            try
            {
                App.User.FirstName = FirstName.Trim();
                App.User.LastName = LastName.Trim();
                App.User.Email = Email;
                await UserService.Instance.SaveUser();
            }
            catch (Exception e)
            {
                Logger.LogError(GetType().Name, "SaveUser", e);
            }
        }

        public async Task GetPrequalQuestions()
        {
            try
            {
                // Loads questions for Property's single agent; on failure the previous
                // PrequalQuestions list is kept and the error is logged.
                PrequalQuestions = await App.BookingService.GetPreQualificationQuestionsAsync(Property.Agent.ID, Property.ID);
            }
            catch (Exception e)
            {
                Logger.LogError(GetType().Name, "GetPrequalQuestions", e);
            }
        }
        /// <summary>
        /// Merges the questions from several agents into PrequalQuestions. After the first agent's
        /// questions, a question already in the list is skipped.
        /// </summary>
        public async Task GetMultiplePrequalQuestions(Dictionary<int, Guid> propsWithAgentIDs)
        {
            try
            {
                // Worked example: agent A returns [q1, q1] and agent B returns [q1, q2]. A's list
                // goes in whole through AddRange, keeping its own duplicate. For B, q1 is skipped
                // and q2 is added, giving [q1, q1, q2]. Contains uses the default equality of
                // PreQualificationQuestion.
                List<PreQualificationQuestion> questionList = new List<PreQualificationQuestion>();
                var result = new List<MultiplePreQualificationQuestion>();
                result = await App.BookingService.GetMultiplePreQualificationQuestionsAsync(propsWithAgentIDs);
                // MultipleQuestions keeps the raw per-agent lists and is assigned before merging,
                // so it is already updated if the merge then throws.
                MultipleQuestions = result;
                for (int i = 0; i < result.Count; i++)
                {
                    // This branch runs whenever the merged list is still empty, so if the first
                    // agent has no questions, the next agent's list is also taken in whole.
                    if (questionList.Count == 0)
                    {
                        questionList.AddRange(result[i].PreQualificationQuestions);
                    }
                    else
                    {
                        for (int j = 0; j < result[i].PreQualificationQuestions.Count; j++)
                        {
                            if (questionList.Contains(result[i].PreQualificationQuestions[j]))
                            {
                                continue;
                            }
                            questionList.Add(result[i].PreQualificationQuestions[j]);
                        }
                    }
                }
                PrequalQuestions = questionList;


            }
            catch (Exception e)
            {
                // Errors here go to LoggerService.TrackError, and PrequalQuestions keeps its old
                // value.
                LoggerService.TrackError(e);
            }
        }
    }
}
