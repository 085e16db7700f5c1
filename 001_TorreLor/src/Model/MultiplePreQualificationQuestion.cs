/*
 * Bundles a list of pre-qualification questions with one agent ID and one prospect ID.
 */
using System;
using System.Collections.Generic;

namespace TorreLor.Model
{
    public class MultiplePreQualificationQuestion
    {
        public Guid AgentID { get; set; }
        public int ProspectID { get; set; }
        public List<PreQualificationQuestion> PreQualificationQuestions { get; set; }
    }
}
