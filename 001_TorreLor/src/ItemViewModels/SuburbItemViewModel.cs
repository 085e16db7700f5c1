/*
 * Bindable wrapper around a SuburbModel for a suburb list, with a tap command supplied by the
 * caller.
 */
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.ItemViewModels
{
    public class SuburbItemViewModel : BaseItemViewModel
    {
        public SuburbModel Suburb { get; }
        public string FullAddress => Suburb.FullAddress;
        /// <summary>
        /// Shows name and postcode on two lines when both exist: "A" and "1234" give "A\n1234".
        /// With no name, the postcode alone is returned.
        /// </summary>
        public string SuburbName
        {
            get
            {
                if (!string.IsNullOrEmpty(Suburb.SuburbName))
                    return Suburb.SuburbName + (string.IsNullOrEmpty(Suburb.Postcode) ? "" : "\n" + Suburb.Postcode);
                return Suburb.Postcode;
            }
        }

        public Command TapCommand { get; }

        public SuburbItemViewModel(SuburbModel suburb, Command tapCommand) : base()
        {
            Suburb = suburb;
            TapCommand = tapCommand;
        }
    }
}
