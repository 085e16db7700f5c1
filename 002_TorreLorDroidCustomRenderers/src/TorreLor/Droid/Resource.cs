/*
 * Nested style resource class whose IDs are refreshed once, before first use; missing-doc warnings
 * are silenced.
 */
#pragma warning disable 1591

namespace TorreLor.Droid
{
	
	
	public partial class Resource
	{
		
		public partial class Style
		{
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
