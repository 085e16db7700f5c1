/*
 * Drives the review screen where a user answers a property's rating questions. SetQuestions copies
 * Property.Questions into new result objects that the page edits. SaveAnswers writes them back to
 * the property, sends each answer to the server one at a time, saves the property, removes its
 * pending-rating activity item and finally runs OnSavedCommand. Property must be set before
 * SetQuestions, and OnSavedCommand must be set before SaveAnswers.
 */
using TorreLor.Model;
using TorreLor.Services;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Property
{
    class PropertyReviewPageViewModel : BaseNavigationPageViewModel
    {
        #region Fields

        private bool isSaving;
        private PropertyModel property;
        private List<PropertyQuestionResult> questions;
        private Command onSavedCommand;
        private bool isNavigating;

        #endregion

        #region Property

        public bool IsSaving
        {
            get { return isSaving; }
            set
            {
                isSaving = value;
                NotifyPropertyChanged(nameof(IsSaving));
            }
        }
        public PropertyModel Property
        {
            get { return property; }
            set
            {
                property = value;
                NotifyPropertyChanged(nameof(Property));
            }
        }
        public List<PropertyQuestionResult> Questions
        {
            get
            {
                return questions;
            }
            set
            {
                questions = value;
                NotifyPropertyChanged(nameof(Questions));
            }
        }

        #endregion

        #region Command

        public Command OnSavedCommand
        {
            get { return onSavedCommand; }
            set
            {
                if (onSavedCommand != value)
                {
                    onSavedCommand = value;
                    NotifyPropertyChanged(nameof(OnSavedCommand));
                }
            }
        }

        public bool IsNavigating
        {
            get => isNavigating;
            set
            {
                isNavigating = value;
                NotifyPropertyChanged(nameof(IsNavigating));
            }
        }

        #endregion

        #region Constructor

        public PropertyReviewPageViewModel(BindableObject page) : base(page) { }

        #endregion

        #region Methods

        public void SetQuestions()
        {
            var tempQuestions = new List<PropertyQuestionResult>();
            // New objects are built field by field, so edits made in the page do not touch the
            // property's own question objects until SaveAnswers assigns the list back.
            foreach (var question in this.Property.Questions)
            {
                var questionN = new PropertyQuestionResult()
                {
                    Answer = question.Answer,
                    AnswerID = question.AnswerID,
                    DefaultOption = question.DefaultOption,
                    LastUpdatedUTC = question.LastUpdatedUTC,
                    Options = question.Options,
                    PropertyID = question.PropertyID,
                    QuestionID = question.QuestionID,
                    QuestionTitle = question.QuestionTitle,
                    QuestionType = question.QuestionType,
                    SortOrder = question.SortOrder,
                    UserID = question.UserID,
                };
                tempQuestions.Add(questionN);
            }
            // Assigning through the setter raises the Questions notification once, after the whole
            // list is built.
            Questions = tempQuestions;
        }

        public async Task SaveAnswers()
        {
            // Replaces the property's question list with the edited copies, so SaveProperty below
            // stores the answers too.
            this.Property.Questions = Questions;
            // Each answer is serialized and sent with its own PUT, and each request is awaited
            // before the next one starts.
            foreach (var question in this.Property.Questions)
            {
                var data = JsonConvert.SerializeObject(question);
                var res = await RemoteDataService.Instance.HttpPut("api/Property/Result", data);
            }
            await App.PropertyService.SaveProperty(this.Property);
            // Removes the PendingRating activity for this property once its answers and the
            // property are saved.
            await ActivityService.Instance.Remove(this.Property.ID, PropertyActivityItemType.PendingRating);
            // OnSavedCommand runs only if its CanExecute allows it, and it must not be null here.
            if (OnSavedCommand.CanExecute(null))
            {
                OnSavedCommand.Execute(null);
            }
        }
        #endregion

    }
}
