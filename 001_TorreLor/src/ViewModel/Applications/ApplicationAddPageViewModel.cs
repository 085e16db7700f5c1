/*
 * Builds the list of properties the user can still apply for and narrows it by typed text.
 * PopulatePropertyList loads enquiries and applications, drops enquired properties that already
 * have a non-withdrawn application, and sorts the rest by street and number into PropertyList.
 * When asked, it keeps only the ApplyWithTA ones. FilterProperties then derives
 * FilteredPropertyList from PropertyList. Neither setter calls it, so it must run after each
 * population and after FilterText changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.Applications;


namespace TorreLor.ViewModel.Applications
{
	internal class ApplicationAddPageViewModel : BaseNavigationPageViewModel
	{
		private List<EnquiryData> enqList;
		private List<ApplicationData> appList;

		private bool isLoading;
		public bool IsLoading
		{
			get => isLoading;
			set
			{
				if (isLoading != value)
				{
					isLoading = value;
					NotifyPropertyChanged(nameof(IsLoading));
				}
			}
		}

		private string filterText;
		public string FilterText
		{
			get => filterText;
			set
			{
				if (filterText != value)
				{
					filterText = value;
					NotifyPropertyChanged(nameof(FilterText));
				}
			}
		}

		private List<PropertyModel> propertyList;
		public List<PropertyModel> PropertyList
		{
			get => propertyList;
			set
			{
				propertyList = value;
				NotifyPropertyChanged(nameof(PropertyList));
			}
		}

		private List<PropertyModel> filteredPropertyList;
		public List<PropertyModel> FilteredPropertyList
		{
			get => filteredPropertyList;
			set
			{
				filteredPropertyList = value;
				NotifyPropertyChanged(nameof(FilteredPropertyList));
			}
		}

		private bool applyWithTA;
		public bool ApplyWithTA
		{
			get => applyWithTA;
			set
			{
				applyWithTA = value;
				NotifyPropertyChanged(nameof(ApplyWithTA));
			}
		}

		private string applicationIcon;
		public string ApplicationIcon
		{
			get => applicationIcon;
			set
			{
				applicationIcon = value;
				NotifyPropertyChanged(nameof(ApplicationIcon));
			}
		}

		private Command refreshPropertiesCommand;
		public Command RefreshPropertiesCommand
		{
			get => refreshPropertiesCommand;
			set
			{
				if (refreshPropertiesCommand != value)
				{
					refreshPropertiesCommand = value;
					NotifyPropertyChanged(nameof(RefreshPropertiesCommand));
				}
			}
		}

		public ApplicationAddPageViewModel(BindableObject page) : base(page)
		{
			// Both lists start empty so bindings and FilterProperties have a list to read before
			// the first population.
			FilteredPropertyList = new List<PropertyModel>();
			PropertyList = new List<PropertyModel>();
		}

		public async Task PopulatePropertyList(bool filtered = false, bool refresh = false)
		{
			ApplyWithTA = filtered;
			enqList = await App.EnquiryService.GetEnquiries(refresh);
			appList = await App.ApplicationService.GetApplications(false);
			// With no enquiries the method returns before touching PropertyList, so the previous
			// list stays in place.
			if (enqList == null || enqList.Count == 0)
				return;

			IEnumerable<PropertyModel> result;
			// A property is excluded only if some application on it is not Withdrawn; for example
			// a property whose sole application was withdrawn is offered again. The inner id list
			// is rebuilt for each enquiry, and two enquiries on one property yield that property
			// twice.
			if (appList == null || appList.Count == 0)
				result = enqList.Select(e => e.PropDetail);
			else
				result = enqList.Where(e => !appList.Where(b => b.AppDetail.ExternalStatus != ApplicationExternalStatus.Withdrawn).Select(a => a.PropDetail.ID).Contains(e.PropDetail.ID)).Select(e => e.PropDetail);


			PropertyList = result
					.OrderBy(p => p.Street)
					.ThenBy(p => p.StreetNo).ToList();

			if (filtered)
				PropertyList = PropertyList.Where(x => x.ApplyWithTA == true).ToList();
		}

		public void FilterProperties()
		{
			IEnumerable<PropertyModel> result = PropertyList;

			// Matching is a case-insensitive substring test on Address, so "main" matches "12 Main
			// St"; with no text the whole PropertyList is copied unfiltered in its existing order.
			if (!string.IsNullOrEmpty(FilterText))
				result = result.Where(p => p.Address.ToLower()
							   .Contains(FilterText.ToLower()))
					.OrderBy(p => p.Street)
					.ThenBy(p => p.StreetNo);

			FilteredPropertyList = result.ToList();
		}
	}
}
