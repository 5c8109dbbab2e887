/*
 * An Editor subclass that adds no behavior of its own yet.
 */
using Xamarin.Forms;

namespace ElneTo
{
	public class BmailEditor : Editor {
		public BmailEditor() {

		}
	}
}
