/*
 * Holds the agent's questions for an application and reports completion once every question has an
 * answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreLor.Model
{
	public class AgentQuestionCategory
	{
		public AgentQuestionCategory()
		{
			QuestionList = new List<AgentApplicationQuestion>();
		}

		public int ID { get; set; }
		public ApplicationCategory Type { get { return ApplicationCategory.AgentQuestions; } }
		public String Name
		{
			get
			{
				return "Agent Questions";
			}
		}
		public String IconURL
		{
			get
			{
				return "tenancy_history_icon.png";
			}
		}

		public List<AgentApplicationQuestion> QuestionList { get; set; }
		public bool IsCompleted
		{
			get
			{
				// A null list counts as incomplete, but an empty list passes, because 0 answered
				// equals 0 questions.
				if (QuestionList == null) return false;

				// An AnswerID of 0 or below counts as unanswered. For example, 3 questions with 2
				// answered gives 2 ≠ 3, so the result is false.
				var count = QuestionList.Count(q => q.AnswerID > 0);
				return QuestionList.Count == count;
			}
		}
	}
}
