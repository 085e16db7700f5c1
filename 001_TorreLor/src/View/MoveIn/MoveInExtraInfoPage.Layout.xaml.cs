/*
 * Loads this ContentPage's XAML markup at runtime, then looks up each named element in that markup
 * and stores it in a field of this partial class. The rest of the page's code then reaches its
 * frames, pickers, date pickers, entries, labels, layouts, behavior and button through those
 * fields. The load has to come first, because the name lookups read the name scope that loading
 * fills.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.Model;
using TorreLor.View.ContentViews;

namespace TorreLor.View.MoveIn
{
    public partial class MoveInExtraInfoPage : ContentPage
    {
		#region init componetns

		/// <summary>
		/// Builds the page from its markup. It must run before any code uses the fields it assigns,
		/// since until then those fields keep their default values.
		/// </summary>
		private void __InitComponentRuntime()
		{
			// Reads the markup tied to the MoveInExtraInfoPage type and applies it to this
			// instance, creating the element tree and registering each x:Name in the page's name
			// scope.
			Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(MoveInExtraInfoPage));
			// Each lookup casts the element it finds to the stated type, so that type must match
			// the one the markup declares; a mismatch fails here rather than later, when the field
			// is used.
			frConnectionDay = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomFrame>(this, "frConnectionDay");
			dpConnectionDay = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomDatePicker>(this, "dpConnectionDay");
			// The validator is a behavior, not a visual element, yet it is found by name in the
			// same scope as the controls.
			weekdayValidator = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.Behaviors.WeekdayValidatorBehavior>(this, "weekdayValidator");
			slEnergisation = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.StackLayout>(this, "slEnergisation");
			frIsElectricityOn = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomFrame>(this, "frIsElectricityOn");
			bpIsElectricityOn = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomPicker>(this, "bpIsElectricityOn");
			frBillsEmail = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomFrame>(this, "frBillsEmail");
			frAltBillingAddr = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomFrame>(this, "frAltBillingAddr");
			// The alternate billing address is a whole content view, kept as one field rather than
			// as its inner controls.
			AltBillingAddress = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.View.ContentViews.EditAddressView>(this, "AltBillingAddress");
			frExtraBilling = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomFrame>(this, "frExtraBilling");
			frMarketingEmails = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomFrame>(this, "frMarketingEmails");
			frConcession = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomFrame>(this, "frConcession");
			eConcessionCardNumber = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomEntry>(this, "eConcessionCardNumber");
			frConcessionType = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomFrame>(this, "frConcessionType");
			bpConcessionType = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomPicker>(this, "bpConcessionType");
			frConcessionExpiry = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomFrame>(this, "frConcessionExpiry");
			dpConcessionExpiry = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomDatePicker>(this, "dpConcessionExpiry");
			frSclerosis = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomFrame>(this, "frSclerosis");
			frLifeSupport = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomFrame>(this, "frLifeSupport");
			lblEnsureLifeSupportCorrect = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>(this, "lblEnsureLifeSupportCorrect");
			frLifeSupportType = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomFrame>(this, "frLifeSupportType");
			bpLifeSupportType = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomPicker>(this, "bpLifeSupportType");
			slGoNeutral = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.StackLayout>(this, "slGoNeutral");
			frGoNeutral = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomFrame>(this, "frGoNeutral");
			goNeutralTerms = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>(this, "goNeutralTerms");
			frDisconnections = Xamarin.Forms.NameScopeExtensions.FindByName<TorreLor.CustomRenderers.CustomFrame>(this, "frDisconnections");
			// The order of the lookups among themselves does not matter; each is independent and
			// needs only the load above.
			btnNext = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Button>(this, "btnNext");
		}
		#endregion
	}
}
