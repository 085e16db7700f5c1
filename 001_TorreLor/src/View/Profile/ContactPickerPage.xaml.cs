/*
 * A popup page that loads the device's contacts each time it appears, sorts them by display name
 * and shows them in a list. Typing in the search box narrows the list to contacts whose name
 * contains the typed text, ignoring case. Picking a contact raises SelectedContact, passing the
 * contact as sender, and then closes the popup.
 */
using TorreLor.CustomRenderers;
using TorreLor.DependencyServices;
using TorreLor.Extensions;
using TorreLor.Model;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Profile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ContactPickerPage : Rg.Plugins.Popup.Pages.PopupPage
	{
		/// <summary>
		/// The unfiltered contacts. Each search filters this list, so clearing the text brings back
		/// every contact.
		/// </summary>
		private List<ContactLists> contactList;
		private List<ContactLists> filteredContactList;
		private string searchText;
		private Command closePopupCommand;

		public List<ContactLists> ContactList
		{
			get { return contactList; }
			set
			{
				contactList = value;
			}
		}

		public List<ContactLists> FilteredContactList
		{
			get { return filteredContactList; }
			set
			{
				filteredContactList = value;
			}
		}

		public string SearchText
		{
			get { return searchText; }
			set
			{
				searchText = value;
			}
		}

		public ContactPickerPage()
		{
			InitializeComponent();

			// The page is its own binding context, so XAML bindings such as the close command
			// resolve against its properties.
			BindingContext = this;
		}

		public Command ClosePopupCommand
		{
			get
			{
				// The command is created on first access and the same instance is reused
				// afterwards.
				return closePopupCommand ?? (closePopupCommand = new Command(ExecuteClosePopupCommand));
			}
		}

		private async void ExecuteClosePopupCommand()
		{
			try
			{
				await PopupNavigation.Instance.PopAsync();
			}
			catch (Exception ex)
			{
				Logger.LogError("ContactPickerPage", "ExecuteClosePopupCommand", ex);
			}
		}

		protected override async void OnAppearing()
		{
			try
			{
				base.OnAppearing();
				// If the service returns null, FilteredContactList keeps its previous value, which
				// is null on the first showing, so the list is empty.
				ContactList = await DependencyService.Get<IContacts>().GetDeviceContactsAsync();
				if (ContactList != null)
				{
					FilteredContactList = ContactList.OrderBy(i => i.DisplayName).ToList();
				}
				listContact.ItemsSource = FilteredContactList;
			}
			catch (Exception ex)
			{
				Logger.LogError("ContactSearch", "OnAppearing", ex);
			}
		}

		public event EventHandler SelectedContact;
		private async void ListContact_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			try
			{
				// Nothing happens without a subscriber. The popup stays open in that case.
				if (e.SelectedItem is ContactLists contact && SelectedContact != null)
				{
					SelectedContact(contact, EventArgs.Empty);
					// This check skips PopAsync when no popup is on the stack.
					if (PopupNavigation.Instance.PopupStack.Count > 0)
					{
						await PopupNavigation.Instance.PopAsync();
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogError("ContactSearch", "ListContact_ItemSelected", ex);
			}
		}

		private void ContactSearch_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (ContactList != null)
				{
					// Results keep ContactList's order, not the sorted order. For example, "jo"
					// matches "John" and "MAJOR".
					FilteredContactList = ContactList.FindAll(i => i.DisplayName.ToUpper().Contains(e.NewTextValue.ToUpper()));
				}
				listContact.ItemsSource = FilteredContactList;
			}
			catch (Exception ex)
			{
				Logger.LogError("ContactSearch", "OnTextChangedOutside", ex);
			}
		}
	}
}
