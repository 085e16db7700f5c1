/*
 * Frame subclass that adds no members, so it behaves as a plain Frame.
 */
using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
	public class CustomFrame : Frame
	{
		public CustomFrame()
		{
		}
	}
}
