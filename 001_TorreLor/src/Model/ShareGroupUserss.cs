/*
 * Describes share groups and their members: a group with its user list, the result of adding a
 * member, and each member's contact details and status. Both the display name and the status text
 * depend on Accepted, so pending members show by mobile number and as "Pending".
 */
using System;
using System.Collections.Generic;

namespace TorreLor.Model
{
    public class ShareGroupUsers
    {
        public ShareGroup Group { get; set; }

        public List<ShareGroupUser> Users { get; set; }
    }

    public class ShareGroup
    {
        public int ID { get; set; }

        public string GroupName { get; set; }

        public DateTime DateAddedUTC { get; set; }
    }

    public class AddGroupUserResponse
    {

        public bool Success { get; set; }

        public ShareGroupUser ReturnValue { get; set; }

        public string ErrorMessage { get; set; }
    }

    public class ShareGroupUser
    {
        public int ID { get; set; }

        public int GroupID { get; set; }

        public Guid UserID { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string Mobile { get; set; }

        public DateTime DateAddedUTC { get; set; }

        public bool Accepted { get; set; }

        public bool Removed { get; set; }

        public string FullName
        {
            get
            {
                // FirstName is compared in upper case, so "NA", "na" or "Na" all fall back to
                // Mobile. A null FirstName passes the test and gives " " + LastName when accepted.
                // An unaccepted member named Jo Lee shows only the mobile.
                if(FirstName?.ToUpper() != "NA" && Accepted)
                {
                    return FirstName + " " + LastName;
                }
                else {
                    return Mobile;
                }
            }
        }

        public string StatusText
        {
            get
            {
                if (Accepted)
                {
                    return "Accepted";
                }
                else {
                    return "Pending";
                }
            }
        }
    }
}
