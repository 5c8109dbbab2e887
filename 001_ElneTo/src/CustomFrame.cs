/*
 * Frame subclass adding a bindable integer OutlineWidth, default 0 and one-way, wrapped by a CLR
 * property over GetValue and SetValue.
 */
using Xamarin.Forms;


namespace ElneTo
{
    public class CustomFrame : Frame
    {
        public static readonly BindableProperty OutlineWidthProperty =
            BindableProperty.Create("OutlineWidth", typeof(int), typeof(CustomFrame), 0, BindingMode.OneWay);

        public int OutlineWidth
        {
            get { return (int)GetValue(OutlineWidthProperty); }
            set { SetValue(OutlineWidthProperty, value); }
        }
    }
}
