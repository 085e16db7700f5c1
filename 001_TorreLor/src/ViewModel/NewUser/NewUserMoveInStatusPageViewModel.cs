/*
 * Binds tenant status, move-in timing and move-in date directly onto a UserPreferencesModel
 * supplied by the caller, so every setter changes that same object. DateNow and DateMax give the
 * range a date may be picked from.
 */
using System;
using TorreLor.Model;
using Xamarin.Forms;
using TorreLor.Extensions;
using TorreLor.Services;
using TorreLor.View;

namespace TorreLor.ViewModel.NewUser
{
	public class NewUserMoveInStatusPageViewModel : BaseNavigationPageViewModel
	{
		UserPreferencesModel preferences;
		bool isLoading;
		public bool IsLoading
		{
			get
			{
				return isLoading;
			}
			set
			{
				isLoading = value;
				NotifyPropertyChanged("IsLoading");
			}
		}

		public TenantStatus Status
		{
			get
			{
				return preferences.Status;
			}
			set
			{
				preferences.Status = value;
				NotifyPropertyChanged("Status");
			}
		}

		public MoveInBy MoveInBy
		{
			get { return preferences.MoveInBy; }
			set
			{
				preferences.MoveInBy = value;
				NotifyPropertyChanged("MoveInBy");
			}
		}

		public DateTime MoveInDate
		{
			get { return preferences.MoveInDate; }
			set
			{
				// Only the UTC field is written, and the value is converted from local time first.
				preferences.MoveInDateUTC = value.ToUniversalTime();
				NotifyPropertyChanged("MoveInDate");
			}
		}

		public DateTime DateNow
		{
			get { return DateTime.Now.Date; }
		}

		/// <summary>
		/// With DateNow, this limits picking to the span from today up to six months ahead in local
		/// time. AddMonths falls back to the month's last day when that day does not exist.
		/// </summary>
		public DateTime DateMax
		{
			get { return DateNow.AddMonths(6); }
		}

		public NewUserMoveInStatusPageViewModel(BindableObject page, UserPreferencesModel preferences) : base(page)
		{
			this.preferences = preferences;

			// A MoveInDateUTC equal to Globals.Epoch is treated as unset, so timing becomes NoDate
			// and the date defaults to today's UTC date.
			if (preferences.MoveInDateUTC == Globals.Epoch)
			{
				preferences.MoveInBy = MoveInBy.NoDate;
				preferences.MoveInDateUTC = DateTime.UtcNow.Date;
			}
		}
	}
}
