/*
 * Defines outcomes of a mobile code request and status codes for inspection and enquiry request
 * responses.
 */
using System.ComponentModel.DataAnnotations;

namespace TorreLor.Model
{
    public enum MobileCodeRequestResponse
    {
        Denied,
        NotAuthenticated,
        UpdateRequired,
        CodeSent
    }

    /// <summary>
    /// Ok is 1, so the default value 0 is not a named status.
    /// </summary>
    public enum ResponseStatus
    {
        Ok = 1,
        TimeNoLongerAvailable =  11,
        AlreadyRegistered = 12,
        TimesNowAvailable = 13,
        ActiveEnquiry = 14,
        InvalidFirstLastName = 31,
        InvalidEmail = 32,
        InvalidMobile = 33,
        InvalidEnquiryID = 35,
        InvalidRequestData = 41,
        PropertyNotListed = 42
    }
}
