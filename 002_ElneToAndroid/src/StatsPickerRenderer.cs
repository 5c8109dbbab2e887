/*
 * Styles StatsPicker's native control once, on first attach, with a drawable background, centered
 * text and a fixed text color.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ElneTo.StatsPicker), typeof(ElneTo.Android.StatsPickerRenderer))]
namespace ElneTo.Android
{
	public class StatsPickerRenderer : PickerRenderer
	{
		public StatsPickerRenderer(Context c) : base(c)
		{

		}

		protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
		{
			base.OnElementChanged(e);

			if (e.OldElement == null)
			{
				var picker = Control;

				picker.SetBackground(Context.GetDrawable(Resource.Drawable.PurpleButton));
				// A fixed opaque RGB color that does not follow the forms element's TextColor.
				picker.SetTextColor(new global::Android.Graphics.Color(107, 166, 52));
				picker.Gravity = global::Android.Views.GravityFlags.Center;
			}
		}
	}
}
