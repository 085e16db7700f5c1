/*
 * Models the profile categories of an application. A generic wrapper pairs a category type with an
 * untyped payload. The identity category tracks uploaded identity files and is complete once the
 * completed files of distinct types add up to enough points.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreLor.Model
{
    /// <summary>
    /// Stores each category of a user's profile on the userapplicationcategory table
    /// </summary>
    public class UserAppDetailCategory
    {
        public ApplicationCategory Type { get; set; }

        /// <summary>
        /// Typed as object, so reading it needs a cast to the class that matches Type.
        /// </summary>
        public object Category { get; set; }
    }

    public class IdentityCategory
    {
        public IdentityCategory()
        {
            // A new instance starts with an empty file list rather than null.
            IdentityFileList = new List<CategoryApplicationFile>();
        }

        public int ID { get; set; }

        public ApplicationCategory Type
        {
            get
            {
                return ApplicationCategory.Identity;
            }
        }

        public string Name
        {
            get
            {
                return "Identity";
            }
        }

        public string IconURL
        {
            get
            {
                return "identity_verification_icon.png";
            }
        }

        public List<CategoryApplicationFile> IdentityFileList { get; set; }

        public bool IsCompleted
        {
            get
            {
                // With no list there is nothing uploaded, so the category counts as incomplete.
                if(IdentityFileList == null)
                {
                    return false;
                }
                // Points needed to complete the identity category
                 int points = 100;
                int total = 0;
                var uniqueIdentities = new List<CategoryApplicationFile>();
                //File types in 'identity' category are limited to 1 per type so return max of IDs
                foreach (CategoryApplicationFile file in IdentityFileList)
                {
                    // Only completed files count, and only the first one of each Type, so
                    // duplicates of one document add their points once.
                    if (file.IsCompleted && !uniqueIdentities.Any(s=>s.Type == file.Type))
                    {
                        uniqueIdentities.Add(file);
                    }
                }
                if(uniqueIdentities != null)
                {
                    foreach (CategoryApplicationFile file in uniqueIdentities)
                    {
                        total = total + file.CategoryPoints;
                    }
                    // Complete at 100 points or more. Completed files of two types worth 70 and 40
                    // give 110 and true, while two 70-point files of the same type give 70 and
                    // false.
                    return total >= points;
                }
                
                return false;
            }
        }

        // Gets the last updated date from the identity file list
        public DateTime LastUpdatedUTC
        {
            get
            {
                var date = Globals.Epoch;
                if (IdentityFileList.Count > 0)
                {
                    // Takes the newest LastUpdatedUTC among all files, completed or not, and
                    // Globals.Epoch when the list is empty.
                    date = IdentityFileList.OrderByDescending(f => f.LastUpdatedUTC).FirstOrDefault()?.LastUpdatedUTC ?? Globals.Epoch;
                }
                return date;
            }
        }
        /// <summary>
        /// Defaults to true and is a plain public field, not a property.
        /// </summary>
        public bool IsMandatory = true;
    }
}
