/*
 * Holds the name and description text of one subscription inclusion.
 */
namespace TorreLor.Model
{
	public class FENLATIAProfileSubscriptionInclusionDetails
	{
		public string Description { get; set; }
        public string Name { get; set; }
	}
}
