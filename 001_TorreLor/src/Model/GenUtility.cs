/*
 * Defines integer codes for the outcome of a mobile-code request and for work or study status;
 * each enum has a zero None member, which is also its default value.
 */
using System.ComponentModel.DataAnnotations;

namespace TorreLor.Model
{
    public enum RequestCodeStatus
    {
        None = 0,
        Valid = 10,
        InvalidMobile = 20,
        InvalidCode = 21,
        MobileInUse = 22,
        PendingGroupMobile = 23,
        ServerError = 30,
    }

    public enum OccupationState
    {
        None = 0,
        Employed = 1,
        Student = 2
    }

    public enum StudentStatus
    {
        None = 0,
        PartTime = 1,
        FullTime = 2
    }

    public enum OccupationStatus
    {
        None = 0,
        Casual = 1,
        PartTime = 2,
        FullTime = 3
    }
}
