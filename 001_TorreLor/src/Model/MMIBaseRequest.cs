using System;
using System.Collections.Generic;

/*
* This model is for tenants that submit or update (if they put in a wrong
* email or something on the submission before completing) a request.
*/

namespace TorreLor.Model
{
    //Request - Used for Moved In
    public class MMIBaseRequest
    {
        /// <summary>
        /// Fields shared by a new submission and a later update of the same request.
        /// </summary>
        public Guid SecretToken { get; set; }

        public DateTime MoveInDate { get; set; }

        public MMIRequestStatus Status { get; set; }

        //Selected Property
        public MMIProperty Property { get; set; }

        //Selected Occupants
        public List<MMIOccupant> Occupants { get; set; }

        // Occupant Type
        public MMIOccupancyType OccupancyType { get; set; }

        //Parameters common to all types
        public DateTime DateAddedUTC { get; set; }
        public DateTime LastUpdatedUTC { get; set; }

    }


}
