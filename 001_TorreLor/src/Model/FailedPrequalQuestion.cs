/*
 * Pairs one property with a list of pre-qualification questions that belong to it.
 */
using System.Collections.Generic;
using TorreLor.Model;

namespace TorreLor.Model
{
    public class FailedPrequalQuestion
    {
        public PropertyModel Property { get; set; }
        public List<PreQualificationQuestion> PreQualificationQuestions { get; set; }
    }
}
