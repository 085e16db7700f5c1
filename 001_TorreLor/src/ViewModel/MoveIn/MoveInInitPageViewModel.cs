/*
 * Holds a loading flag and MmiDominosHeight for the move-in start page. Both setters raise a
 * change only when the value differs.
 */
using Xamarin.Forms;

namespace TorreLor.ViewModel.MoveIn
{
	class MoveInInitPageViewModel : BaseNavigationPageViewModel
	{
		#region Private

		private bool isLoading;

		private double mmiDominosHeight;

		#endregion

		#region Public Properties
		public bool IsLoading
		{
			get
			{
				return isLoading;
			}
			set
			{
				if (isLoading != value)
				{
					isLoading = value;
					NotifyPropertyChanged(nameof(IsLoading));
				}
			}
		}

		public double MmiDominosHeight
		{
			get
			{
				return mmiDominosHeight;
			}
			set
			{
				// Exact double comparison: assigning the same height again raises no change event.
				if (mmiDominosHeight != value)
				{
					mmiDominosHeight = value;
					NotifyPropertyChanged(nameof(MmiDominosHeight));
				}
			}
		}
		#endregion

		public MoveInInitPageViewModel(BindableObject page) : base(page)
		{
		}
	}
}
