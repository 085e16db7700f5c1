/*
 * Models one question in an application form together with its answer. Only Answer and
 * ParentAnswer raise PropertyChanged, so bindings see edits to those two and not to the plain
 * auto-properties.
 */
namespace TorreLor.Model
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public class AgentApplicationQuestion : INotifyPropertyChanged
    {
        public Guid ProspectGUID { get; set; } = Guid.Empty;

        public int QuestionID { get; set; }

        public AppTrackerQuestionType Type { get; set; }

        public string QuestionTitle { get; set; } = "";

        public int AnswerID { get; set; }

        string answer;

        public string Answer
        {
            get
            {
                return answer;
            }

            set
            {
                answer = value;
                OnPropertyChanged();
            }
        }

        string parentAnswer;

        public string ParentAnswer
        {
            get
            {
                return parentAnswer;
            }

            set
            {
                parentAnswer = value;
                OnPropertyChanged();
            }
        }

        public bool IsResponse { get; set; }

        public string Options { get; set; } = "";

        public bool Mandatory { get; set; }

        /// <summary>
        /// Defaulting to Int32.MaxValue places a question with no explicit order after every
        /// ordered one when sorted ascending.
        /// </summary>
        public int SortOrder { get; set; } = Int32.MaxValue;

        /// <summary>
        /// The default is the local time at which the object is constructed, not a fixed value.
        /// </summary>
        public DateTime DatePickerAnswer { get; set; } = DateTime.Now;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling setter's name, and the event fires on every set,
        /// even when the value is unchanged; with no subscribers nothing happens.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
