/*
 * Label subclass that adds no members, so it behaves as a plain Label.
 */
using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
	/// <seealso cref="Xamarin.Forms.Label" />
	public class HtmlFormattedLabel : Label
	{
		public HtmlFormattedLabel()
		{
		}
	}
}
