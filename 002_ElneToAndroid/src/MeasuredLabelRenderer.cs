/*
 * After the native control is first created, reports the drawn width of a MeasuredLabel's text
 * back to the forms label, in dp rounded up.
 */
using System;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ElneTo.MeasuredLabel), typeof(ElneTo.Android.MeasuredLabelRenderer))]
namespace ElneTo.Android
{
	public class MeasuredLabelRenderer : LabelRenderer
	{
		public MeasuredLabelRenderer()
		{

		}

		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			base.OnElementChanged(e);

			if (e.OldElement == null)
			{

				MeasuredLabel formsLabel = (MeasuredLabel)e.NewElement;
				// The width is measured once, so later text changes do not update ActualWidth.
				formsLabel.ActualWidth = GetTextWidth(Control);
			}
		}

		private int GetTextWidth(TextView textView)
		{
			var bounds = new global::Android.Graphics.Rect();
			var textPaint = textView.Paint;
			string text = textView.Text;
			textPaint.GetTextBounds(text, 0, text.Length, bounds);
			// Pixels are divided by density and then rounded up: 301 px at density 2.0 gives
			// 150.5, which becomes 151.
			return (int)Math.Ceiling(ConvertPixelsToDp(bounds.Width()));
		}

		static float ConvertPixelsToDp(float px)
		{
			var metrics = Forms.Context.Resources.DisplayMetrics;
			return px / metrics.Density;
		}
	}
}
