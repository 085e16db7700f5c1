using Akavache;
using Akavache.Sqlite3.Internal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreLor.Model
{
    /// <summary>
    /// The answer each question to the property
    /// </summary>
    public class PropertyQuestionResult
    {
        /// <summary>
        /// Stores the ID of the answer
        /// </summary>
        [PrimaryKey]
        public int AnswerID { get; set; }
        /// <summary>
        /// The ID of the question
        /// </summary>
        public int QuestionID { get; set; }
        /// <summary>
        /// Sort order of the question
        /// </summary>
        public int SortOrder { get; set; }
        /// <summary>
        /// Guid of the user who answered the question
        /// </summary>
        public Guid UserID { get; set; }
        /// <summary>
        /// The property ID of the answer
        /// </summary>
        public int PropertyID { get; set; }
        /// <summary>
        /// The date and time of when the question was answered
        /// </summary>
        public DateTime LastUpdatedUTC { get; set; } = Globals.Epoch;
        /// <summary>
        /// Stores what we need to render on the UI, e.g Lat/Long, Free Text etc
        /// </summary>
        public QuestionType QuestionType { get; set; }
        /// <summary>
        /// TItle of the question
        /// </summary>
        public string QuestionTitle { get; set; }

        /// <summary>
        /// Options of the question delimited by ;  e.g Yes;No;Maybe is 3 options
        /// </summary>
        public string Options { get; set; }

        /// <summary>
        /// Splits the option values up so we can render as required, if empty will return an empty list
        /// </summary>
        public List<string> OptionsList
        {
            // Each read builds a new list from Options, so changes to the returned list are not
            // kept.
            get
            {
                if(string.IsNullOrEmpty(Options))
                {
                    return new List<string>();
                }
                else
                {
                    // Empty segments are kept, e.g. "Yes;;No" gives three items including an empty
                    // string, and "Yes;No;Maybe" gives three.
                    return Options.Split(';').ToList();
                }
            }
        }

        /// <summary>
        /// Starts empty rather than null so string operations on an unanswered question need no
        /// null check.
        /// </summary>
        public string Answer { get; set; } = string.Empty;

        /// <summary>
        /// Used to render a slider min value
        /// </summary>
        public string MinOption => OptionsList.Count == 0 ? "" : OptionsList.First().Trim();

        /// <summary>
        /// Used to render a slider max value
        /// </summary>
        public string MaxOption => OptionsList.Count == 0 ? "" : OptionsList.Last().Trim();

        public string DefaultOption { get; set; }

        /// <summary>
        /// Used in conjuction with Yes or No questions to show what option was selected
        /// </summary>
        public BtnStatus ButtonPressed { get; set; } 
    }

    /// <summary>
    /// BaseViewmodel used to store the value of a prop answer of type Yes or No, to show what was answered on the property details page
    /// </summary>
    public class BtnStatus : ViewModel.BaseViewModel
    {

        /// <summary>
        /// Each setter raises change notification so the yes/no/maybe button opacity updates in the
        /// UI.
        /// </summary>
        private bool yesBtn { get; set; }
        /// <summary>
        /// Used to change opacity of the yes/no/maybe button
        /// </summary>
        public bool YesBtn
        {
            get
            {
                return yesBtn;
            }
            set
            {
                yesBtn = value;
                // The event is raised even when the value has not changed.
                NotifyPropertyChanged(nameof(YesBtn));
            }
        }

        private bool noBtn { get; set; }

        public bool NoBtn
        {
            get
            {
                return noBtn;
            }
            set
            {
                noBtn = value;
                NotifyPropertyChanged(nameof(NoBtn));
            }
        }

        private bool maybeBtn { get; set; }
        public bool MaybeBtn
        {
            get
            {
                return maybeBtn;
            }
            set
            {
                maybeBtn = value;
                NotifyPropertyChanged(nameof(MaybeBtn));
            }
        }
    }
}
