/*
 * Holds the natural or bottled gas choice for a move-in, with natural gas preselected, and
 * replaces the back command. Its setters only raise changes, and neither choice clears the other.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using TorreLor.Model;
using TorreLor.Services;

namespace TorreLor.ViewModel.MoveIn
{
	class MoveInGasTypePageViewModel : BaseNavigationPageViewModel
	{

		#region Private
		private bool isLoading;
		private bool selectNaturalGas = true;
		private bool selectBottledGas;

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
				isLoading = value;
				NotifyPropertyChanged(nameof(IsLoading));
			}
		}

		public bool SelectNaturalGas
		{
			get
			{
				return selectNaturalGas;
			}
			set
			{
				selectNaturalGas = value;
				NotifyPropertyChanged(nameof(SelectNaturalGas));
			}
		}

		public bool SelectBottledGas
		{
			get
			{
				return selectBottledGas;
			}
			set
			{
				selectBottledGas = value;
				NotifyPropertyChanged(nameof(SelectBottledGas));
			}
		}

		#endregion


		public MoveInGasTypePageViewModel(BindableObject page, List<MMIDefaultPlan> selectedPlans) : base(page)
		{
			this.BackCommand = new Command(async () =>
			{
				// Removes electricity plans from the list passed in, which the lambda captures, so
				// whoever holds that list sees the removal before going back.
				selectedPlans.RemoveAll(plan => plan.ConnectionType == MMIConnectionType.Electricity);
				await NavigationService.NavigateBack();
			});
		}

	}

}
