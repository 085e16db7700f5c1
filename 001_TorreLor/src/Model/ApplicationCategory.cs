/*
 * Sections of an application, numbered 1 to 14. Zero, the default value, matches no member, so an
 * unset value stays distinguishable from every category.
 */
namespace TorreLor.Model
{
    public enum ApplicationCategory
    {
        Identity = 1,
        TenancyHistory = 2,
        FinancialProof = 3,
        OtherApplicants = 4,
        PersonalReferences = 5, //Referencee details
        EmergencyContacts = 6,
        Pets = 7,
        PersonalDetail = 8,
        AgentQuestions = 9,
        EmploymentDetail = 10, //Employment Detail
        ApplicationFile = 11,
        ReferenceResponse = 12, //All four response 
        Vehicles = 13,
        ExternalDatabase = 14
    }
}
