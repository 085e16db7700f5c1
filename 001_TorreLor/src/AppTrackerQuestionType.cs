/*
 * Question input kinds; only TextArea is numbered, the rest follow 1 to 9.
 */
namespace TorreLor
{
    public enum AppTrackerQuestionType
    {
        TextArea = 0,
        SmallTextBox,
        LargeTextBox,
        RadioButton,
        DropDown,
        Price,
        Date,
        Attachment,
        Switch,
        SwitchComment
    }
}
