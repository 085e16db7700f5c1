using System;
using System.Collections.Generic;

/*
* This model is for agents that are getting requests for a property. 
*/

namespace TorreLor.Model
{
    //Request - Used for Moved In
    public class MMIAgentRequest
    {
        /// <summary>
        /// The agent and secret tokens default to Guid.Empty when they are not supplied.
        /// </summary>
        public Guid AgentToken { get; set; }
        public Guid SecretToken { get; set; }
        public string CaseReferenceToken { get; set; }

        public MMIRequestStatus Status { get; set; }

        public DateTime MoveInDate { get; set; }
    
        //Customer Type
        public MMICustomerType CustomerType { get; set; }
        public MMIOccupancyType OccupancyType { get; set; }

        public string SourcePropertyToken { get; set; }

        //Selected Property
        public MMIProperty Property { get; set; }

        //Selected Occupants
        public List<MMIOccupant> Occupants { get; set; }

        /// <summary>
        /// Timestamps are meant to be UTC, as their names say.
        /// </summary>
        public DateTime DateAddedUTC { get; set; }
        public DateTime LastUpdatedUTC { get; set; }

    }
}
