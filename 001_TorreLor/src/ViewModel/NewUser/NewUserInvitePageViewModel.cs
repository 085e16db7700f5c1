/*
 * Page state for the invite step, where InvitePeople opens the platform share flow only while
 * Invite is true.
 */
using System;
using System.Threading.Tasks;
using TorreLor.DependencyServices;
using Xamarin.Forms;

namespace TorreLor.ViewModel.NewUser
{
	class NewUserInvitePageViewModel : BaseNavigationPageViewModel
	{
		bool isLoading;
		public bool IsLoading
		{
			get { return isLoading; }
			set
			{
				isLoading = value;
				NotifyPropertyChanged("IsLoading");
			}
		}

		bool invite = true;
		public bool Invite
		{
			get { return invite; }
			set
			{
				if (invite != value)
				{
					invite = value;
					NotifyPropertyChanged("Invite");
				}
			}
		}

		public NewUserInvitePageViewModel(BindableObject page) : base(page)
		{
		}

		public async Task InvitePeople()
		{
			if (Invite)
			{
				await DependencyService.Get<IShare>().Invite();
				// Keeps the returned task pending for one second after the share call returns,
				// before the caller continues.
				await Task.Delay(1000);
			}
		}
	}
}
