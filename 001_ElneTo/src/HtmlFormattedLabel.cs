/*
 * A Xamarin.Forms label with a white background that fills and expands vertically, carrying a
 * bindable boolean flag that defaults to false.
 */
using Xamarin.Forms;
namespace ElneTo
{
	public class HtmlFormattedLabel: Label
	{
		public HtmlFormattedLabel ()
		{
						BackgroundColor = Color.White;
			VerticalOptions = LayoutOptions.FillAndExpand;
			}
		public bool ShouldRenderHtml
		{
			// The value lives in the bindable property store, so one-way bindings from a source
			// can set it.
			get { return (bool)GetValue (ShouldRenderHtmlProperty); }
			set { SetValue (ShouldRenderHtmlProperty, value); }
		}

		public static readonly BindableProperty ShouldRenderHtmlProperty =
			BindableProperty.Create (propertyName: "ShouldRenderHtml",
			returnType: typeof(bool),
			declaringType: typeof(HtmlFormattedLabel),
			defaultValue: false, defaultBindingMode: BindingMode.OneWay);
	}
}
