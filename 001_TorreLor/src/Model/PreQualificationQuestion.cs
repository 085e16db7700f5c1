/*
 * Pre-qualification question bound to the UI, with its answer and its per-question settings. For
 * checkbox questions the check state is kept in IsChecked and mirrored into Answer.Answer as
 * "True" or "False". The Checked command toggles it and refreshes CheckImage.
 */
using TorreLor.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorreLor.Model
{
    public class PreQualificationQuestion : BaseViewModel
    {
        public int QuestionID { get; set; }
        public string Description { get; set; } = "";
        public string DisplayText { get; set; } = "";
        public QuestionWidth QuestionWidth { get; set; } = QuestionWidth.Large;
        public bool Sensitive { get; set; }
        public int DefaultSortOrder { get; set; }
        public bool DefaultIsMandatory { get; set; }
        public string QuestionOptions { get; set; } = "";
        public string DefaultRequiredAnswer { get; set; } = "";
        public bool Deleted { get; set; }
        public PropertyType Type { get; set; }
        public bool QuestionEnabled { get; set; }
        public PreQualificationQuestionSettings QuestionSettings { get; set; }
        public PreQualificationAnswer Answer { get; set; }
        public int DefaultPageNumber { get; set; }
        public ICommand Checked { get; set; }

        private PrequalQuestionType questionType;
        public PrequalQuestionType QuestionType
        {
            get { return questionType; }
            set
            {
                // IsChecked is read from the answer at the moment QuestionType is set, so Answer
                // must be assigned first. It is only ever set to true here, never cleared.
                if (value == PrequalQuestionType.Checkbox)
                {
                    if (Answer?.Answer == "True")
                        IsChecked = true;
                }

                questionType = value;
            }
        }

        public List<string> QuestionOptionsList
        {
            get
            {
                if (!string.IsNullOrEmpty(QuestionOptions))
                {
                    // Options are separated by semicolons: "Yes;No" gives two items, and "Yes;"
                    // gives "Yes" plus an empty item. A new list is built on each read.
                    return QuestionOptions.Split(new char[] { ';' }).ToList();
                }
                else
                {
                    return null;
                }
            }
        }

        public bool IsChecked { get; set; }

        public PreQualificationQuestion()
        {
            Checked = new Command(ChangeCheckStatus);
        }

        public string CheckImage
        {
            get
            {
                if (IsChecked)
                {
                    return "check_icon.png";
                }
                else
                {
                    return "circle_grey_outline.png";
                }
            }
        }

        public void ChangeCheckStatus()
        {
            IsChecked = !IsChecked;
            // bool.ToString gives "True" or "False", which matches the "True" check in
            // QuestionType; Answer must not be null. Only CheckImage is raised, because IsChecked
            // itself sends no notification.
            Answer.Answer = IsChecked.ToString();
            NotifyPropertyChanged("CheckImage");
        }

        public bool IsValid
        {
            get
            {
                // The question is invalid only when the answer is null or empty and the settings
                // mark it mandatory. Answer and QuestionSettings must both be set.
                if (string.IsNullOrEmpty(Answer.Answer) && QuestionSettings.IsMandatory == true)
                {
                    return false;
                }

                return true;
            }
        }
    }
}
