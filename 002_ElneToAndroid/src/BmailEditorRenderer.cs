/*
 * Gives BmailEditor's native text a gray color, using one shared value for red, green and blue.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ElneTo.BmailEditor), typeof(ElneTo.Android.BmailEditorRenderer))]
namespace ElneTo.Android
{
	public class BmailEditorRenderer : EditorRenderer
	{
		public BmailEditorRenderer(Context c) : base(c)
		{

		}

		protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
		{
			base.OnElementChanged(e);

			// This runs only on first attach, so the color is set once for each native control.
			if (e.OldElement == null)
			{
				Control.SetTextColor(new global::Android.Graphics.Color(Common.DarkTextColorRgb, Common.DarkTextColorRgb, Common.DarkTextColorRgb));
			}
		}
	}
}
