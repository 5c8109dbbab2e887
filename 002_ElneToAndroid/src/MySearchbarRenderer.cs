/*
 * Subclasses SearchBarRenderer without changing any of its behavior.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ElneTo.Android
{
	public class MySearchbarRenderer : SearchBarRenderer
	{
		public MySearchbarRenderer()
		{
		}
}
}
