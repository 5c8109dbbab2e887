/*
 * A Picker subclass that adds no behavior of its own yet.
 */
using Xamarin.Forms;

namespace ElneTo
{
	public class StatsPicker : Picker
	{
		public StatsPicker ()
		{
		}
	}
}
