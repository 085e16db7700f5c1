/*
 * Defines platform, tab, sort direction, Prequal question type and three-way answer codes.
 */
using System.ComponentModel.DataAnnotations;

namespace TorreLor.Model
{
    public enum TenantAppPlatform
    {
        Android,
        iOS,
        Web
    }

    public enum PropertiesTab
    {
        Enquiries,
        Inspections
    }

    public enum OrderBy
    {
        Ascending = 0,
        Descending = 1,
    }

    public enum PrequalQuestionType
    {
        Unknown = 0,
        TextSingleLine = 1,
        TextMultiline = 2,
        Dropdown = 3,
        Datepicker = 4,
        Checkbox = 5,
        CheckboxList = 6
    }

    public enum TriState
    {
        /// <summary>
        /// NotAnswered is -1, so a default TriState is No rather than NotAnswered.
        /// </summary>
        NotAnswered = -1,
        No = 0,
        Yes = 1
    }
}
