/*
 * Extends FilterModel with one flag per application status group. All five default to true, so
 * every group shows until one is switched off.
 */
namespace TorreLor.Model
{
    public class ApplicationFilterModel : FilterModel
    {
		public bool ShowReceivedStatus { get; set; } = true;
		public bool ShowProcessingStatus { get; set; } = true;
		public bool ShowPaidStatus { get; set; } = true;
		public bool ShowUnsuccessfulStatus { get; set; } = true;
		public bool ShowWithdrawnStatus { get; set; } = true;
	}
}
