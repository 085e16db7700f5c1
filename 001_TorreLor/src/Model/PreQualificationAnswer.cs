/*
 * One prospect's answer to a question. AgentID defaults to Guid.Empty and Answer to an empty
 * string, not null.
 */
using System;

namespace TorreLor.Model
{
    public class PreQualificationAnswer
    {
		public int ID { get; set; }
        public Guid AgentID { get; set; } = Guid.Empty;
		public int QuestionID { get; set; }
		public int ProspectID { get; set; }
		public string Answer { get; set; } = "";
		public DateTime DateAddedUTC{ get; set; }
		public DateTime LastUpdatedUTC { get; set; }
	}
}
