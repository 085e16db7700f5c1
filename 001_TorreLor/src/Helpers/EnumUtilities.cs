/*
 * Maps application document types and application categories to the text shown to users. Each
 * overload is a switch with one fixed label per listed member. Any value not listed falls to the
 * default and yields "None", including an integer cast to the enum that matches no member.
 */
using TorreLor.Model;

namespace TorreLor.Helpers
{
    public class EnumUtilities
    {
        /// <summary>
        /// Most labels are the member name split into words. For example, DriversLicense gives
        /// "Drivers License", with no apostrophe added.
        /// </summary>
        public static string GetDisplayText(ApplicationDocumentType type)
        {
            switch (type)
            {
                case ApplicationDocumentType.BankStatement:
                    return "Bank Statement";
                case ApplicationDocumentType.BirthCertificate:
                    return "Birth Certificate";
                case ApplicationDocumentType.CenterlinkStatement:
                    return "Centerlink Statement";
                case ApplicationDocumentType.CitizenshipCertificate:
                    return "Citizenship Certificate";
                case ApplicationDocumentType.DriversLicense:
                    return "Drivers License";
                case ApplicationDocumentType.EmploymentAgreement:
                    return "Employment Agreement";
                case ApplicationDocumentType.MedicareCard:
                    return "Medicare Card";
                case ApplicationDocumentType.Passport:
                    return "Passport";
                case ApplicationDocumentType.Payslip:
                    return "Payslip";
                case ApplicationDocumentType.StudentCard:
                    return "Student Card";
                default:
                    return "None";
            }
        }

        /// <summary>
        /// Uses the same scheme for categories, but a label need not match its member name.
        /// </summary>
        public static string GetDisplayText(ApplicationCategory category)
        {
            switch (category)
            {
                case ApplicationCategory.AgentQuestions:
                    return "Agent Questions";
                case ApplicationCategory.EmergencyContacts:
                    return "Emergency Contacts";
                case ApplicationCategory.FinancialProof:
                    return "Financial Proof";
                case ApplicationCategory.Identity:
                    return "Identity";
                // OtherApplicants is shown as "Other Residents", so searching the UI text for the
                // member name will not find this case.
                case ApplicationCategory.OtherApplicants:
                    return "Other Residents";
                case ApplicationCategory.PersonalDetail:
                    return "Personal Detail";
                case ApplicationCategory.PersonalReferences:
                    return "Personal References";
                case ApplicationCategory.Pets:
                    return "Pets";
                case ApplicationCategory.TenancyHistory:
                    return "Tenancy History";
                // Reached by any category not listed above, which keeps the result non-null.
                default:
                    return "None";
            }
        }
    }
}
