/*
 * Draws a BasicButton as a native RelativeLayout that holds a centered horizontal row of an icon
 * and a text label. OnElementChanged builds these views for each new element and keeps them in
 * NativeButtonInfo. OnElementPropertyChanged then pushes later changes of text, text color, icon
 * and size into those same views. Press feedback and click raising exist only when the background
 * is not transparent, because the touch handler is attached in SetUpBackgroundColor.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static AndroidX.Core.Content.Resources.ResourcesCompat;
using View = Xamarin.Forms.View;
using RelativeLayout = Android.Widget.RelativeLayout;

[assembly: ExportRenderer(typeof(ElneTo.BasicButton), typeof(ElneTo.Android.BasicButtonRenderer))]
namespace ElneTo.Android
{
	public class BasicButtonRenderer : ViewRenderer
	{
		BasicButton formsButton;
		NativeButtonInfo nativeButton;

		public BasicButtonRenderer(Context c) : base(c) { }

		protected override void OnElementChanged(ElementChangedEventArgs<View> e)
		{
			base.OnElementChanged(e);

			// A null new element means nothing is attached, so no native view is built and
			// nativeButton keeps its previous value.
			formsButton = (BasicButton)e.NewElement;

			if (formsButton == null)
				return;

			nativeButton = GetNativeButton();
			SetNativeControl(nativeButton.OuterLayout);
		}

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == "Text")
			{
				nativeButton.TextView.Text = formsButton.Text;
				return;
			}
			else if (e.PropertyName == "TextColor")
			{
				// A color with alpha of zero or less, such as transparent or Color.Default, leaves
				// the native text color as it is.
				if (formsButton.TextColor.A > 0)
				{
					nativeButton.TextView.SetTextColor(GetAndroidColor(formsButton.TextColor));
					return;
				}
			}
			else if (e.PropertyName == "LeftIcon")
			{
				SetLeftIcon(formsButton.LeftIcon, nativeButton.Image);
				return;
			}
			else if (e.PropertyName == nameof(BasicButton.Width) || e.PropertyName == nameof(BasicButton.Height))
			{
				if (formsButton.IsOnlyImage)
				{
					// Forms sizes are in device-independent units, and ApplyDimension turns them
					// into pixels: a width of 40 at density 2.0 gives 80 px.
					var width = (int)TypedValue.ApplyDimension(
	   ComplexUnitType.Dip, (float)formsButton.Width, Context.Resources.DisplayMetrics);
					var height = (int)TypedValue.ApplyDimension(
											ComplexUnitType.Dip, (float)formsButton.Height, Context.Resources.DisplayMetrics);

					// Only an image-only button sizes its image to the forms size; other buttons
					// keep wrap-content sizing.
					nativeButton.Image.LayoutParameters = new LinearLayout.LayoutParams(width, height);
				}
			}
		}

		NativeButtonInfo GetNativeButton()
		{
			if (formsButton == null)
				return null;

			var context = Context;
			var outerLayout = new RelativeLayout(context) { Id = global::Android.Views.View.GenerateViewId() };
			outerLayout.LayoutParameters = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
			outerLayout.SetPadding((int)formsButton.Padding.Left, (int)formsButton.Padding.Top, (int)formsButton.Padding.Right, (int)formsButton.Padding.Bottom);

			var innerLayout = new LinearLayout(context) { Id = global::Android.Views.View.GenerateViewId() };
			innerLayout.Orientation = Orientation.Horizontal;
			innerLayout.LayoutParameters = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
			innerLayout.SetGravity(GravityFlags.Center);

			var imageView = new ImageView(context) { Id = global::Android.Views.View.GenerateViewId() };
			imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
			imageView.LayoutParameters = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

			SetLeftIcon(formsButton.LeftIcon, imageView);

			var textView = new TextView(context)
			{
				TextAlignment = global::Android.Views.TextAlignment.Center,
				Text = formsButton.Text,
				TextSize = (float)formsButton.FontSize,
				Id = global::Android.Views.View.GenerateViewId(),
				Gravity = GravityFlags.Center
			};

			textView.LayoutParameters = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);

			if (formsButton.TextColor.A > 0)
				textView.SetTextColor(GetAndroidColor(formsButton.TextColor));

			innerLayout.AddView(imageView);
			innerLayout.AddView(textView);

			outerLayout.AddView(innerLayout);

			// The rule must go on the params that the RelativeLayout owns. CenterInParent centers
			// the icon-and-text row, and the params are assigned back so the layout applies the
			// rule.
			var innerLayoutParams = (RelativeLayout.LayoutParams)innerLayout.LayoutParameters;

			innerLayoutParams.AddRule(LayoutRules.CenterInParent);
			innerLayout.LayoutParameters = innerLayoutParams;

			// A transparent background skips this call, and with it the touch handler that raises
			// clicks.
			if (formsButton.BackgroundColor != Xamarin.Forms.Color.Transparent)
				SetUpBackgroundColor(formsButton.BackgroundColor, outerLayout);

			return new NativeButtonInfo(outerLayout, imageView, textView);
		}

		void SetLeftIcon(FileImageSource leftIcon, ImageView image)
		{
			// The check and the lookup read formsButton.LeftIcon, not the leftIcon argument; both
			// callers pass that same value.
			if (formsButton.LeftIcon != null && formsButton.LeftIcon.File != null)
			{
				Drawable drawable = null;

				try
				{
					// The name is first looked up as a drawable resource in the app package. If
					// that throws, for example because no such resource exists, the name is loaded
					// as a file path instead.
					drawable = GetDrawable(Resources, Resources.GetIdentifier(formsButton.LeftIcon.File, "drawable", Context.PackageName), null);
				}
				catch
				{
					drawable = Drawable.CreateFromPath(formsButton.LeftIcon.File);
				}

				image.SetImageDrawable(drawable);
			}
		}

		void SetUpBackgroundColor(Xamarin.Forms.Color bgColor, RelativeLayout layout)
		{
			var backgroundColor = GetAndroidColor(bgColor);

			// Each channel drops by 30 and is clamped at 0, so RGB (100, 20, 200) becomes (70, 0,
			// 170) for the pressed state.
			Func<int, int> darken = (int component) =>
			{
				return Math.Max(0, component - 30);
			};

			var backgroundColorPressed = new global::Android.Graphics.Color(darken(backgroundColor.R), darken(backgroundColor.G), darken(backgroundColor.B));

			layout.SetBackgroundColor(backgroundColor);

			layout.Touch += (sender, e) =>
			{
				// Outside and Cancel restore the normal color without raising a click.
				if (e.Event.Action == MotionEventActions.Outside || e.Event.Action == MotionEventActions.Cancel)
				{
					layout.SetBackgroundColor(backgroundColor);
				}
				else if (e.Event.Action == MotionEventActions.Down)
				{
					layout.SetBackgroundColor(backgroundColorPressed);
				}
				else if (e.Event.Action == MotionEventActions.Up)
				{
					// A click is raised only when the finger lifts strictly inside the box built
					// from the layout's position and size; the normal color is restored either
					// way.
					if (e.Event.GetY() > layout.GetY() && e.Event.GetX() > layout.GetX() && e.Event.GetX() < layout.GetX() + layout.Width && e.Event.GetY() < layout.GetY() + layout.Height)
					{
						formsButton.RaiseOnClicked();
					}

					layout.SetBackgroundColor(backgroundColor);
				}
			};
		}

		global::Android.Graphics.Color GetAndroidColor(Xamarin.Forms.Color color)
		{
			// Forms channels run from 0 to 1 and are scaled to 0–255 with truncation, so 0.5 gives
			// 127. Alpha is dropped, which makes the result opaque.
			int red = (int)(color.R * 255);
			int green = (int)(color.G * 255);
			int blue = (int)(color.B * 255);

			return new global::Android.Graphics.Color(red, green, blue);
		}

		/// <summary>
		/// Holds the three views that property changes update after the button is built.
		/// </summary>
		class NativeButtonInfo
		{
			public RelativeLayout OuterLayout { get; private set; }
			public ImageView Image { get; private set; }
			public TextView TextView { get; private set; }


			public NativeButtonInfo(RelativeLayout outerLayout, ImageView image, TextView textView)
			{
				OuterLayout = outerLayout;
				Image = image;
				TextView = textView;
			}
		}
	}
}
