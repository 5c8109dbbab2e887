/*
 * An Entry subclass that adds nothing beyond the base control.
 */
using Xamarin.Forms;

namespace ElneTo
{
	public class PlainWhiteEntry : Entry
	{
		public PlainWhiteEntry()
		{
		}
	}
}
