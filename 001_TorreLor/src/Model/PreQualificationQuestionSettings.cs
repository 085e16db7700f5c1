/*
 * Per-question settings for an agent and property: page, sort order, whether the question is
 * mandatory and enabled, and the required answer. PageNumber defaults to 1 and AgentID to
 * Guid.Empty.
 */
using TorreLor.ViewModel;
using System;

namespace TorreLor.Model
{
    public class PreQualificationQuestionSettings : BaseViewModel
    {
        public int ID { get; set; }
        public int QuestionID { get; set; }
        public PreQualSettingType SettingType { get; set; }
        public Guid AgentID { get; set; } = Guid.Empty;
        public int PropertyID { get; set; }
        public int PageNumber { get; set; } = 1;
        public int SortOrder { get; set; }
        public bool IsMobileROL { get; set; }
        public bool IsMandatory { get; set; }
        public string RequiredAnswer { get; set; } = "";
        public bool IsEnabled { get; set; }
    }
}
