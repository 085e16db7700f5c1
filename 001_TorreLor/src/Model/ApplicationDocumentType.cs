/*
 * Document kinds coded in blocks of hundreds: identity documents 101–111, financial 201–207, pet
 * photo 301, reference responses 401–405, vehicle 501 and external database 601. General is 701,
 * and the application files are 1001 and 1101. None is zero, the default.
 */
namespace TorreLor.Model
{
    public enum ApplicationDocumentType
    {
        None = 0,
        //Identity
        DriversLicense = 101,
        BirthCertificate = 102,
        CitizenshipCertificate = 103,
        Passport = 104,
        StudentCard = 105,
        MedicareCard = 106,
        Visa = 107,
        ProofofAgeCard = 108,
        ProofofAddress = 109,
        GeneralIdentification = 110,
        MarriageCertificate = 111,
        Payslip = 201,
        BankStatement = 202,
        EmploymentAgreement = 203,
        CenterlinkStatement = 204,
        GeneralFinancial = 205,
        CurrentTenantLedger = 206,
        PreviousTenantLedger = 207,
        PetPhoto = 301,
        /// <summary>
        /// The response documents run 401 to 405, one code for each kind of response.
        /// </summary>
        PropertyReferenceResponse = 401,
        EmploymentReferenceResponse = 402,
        PersonalReferenceResponse = 403,
        EmergencyContactResponse = 404,
        ApplicationQuestionsResponse = 405,
        VehicleFile = 501,
        ExternalDatabaseFile = 601,
        General = 701,
        ApplicationFile = 1001,
        ApplicationForTenant = 1101
    }
}
