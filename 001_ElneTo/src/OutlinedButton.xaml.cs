/*
 * Wraps an inner button in a bordered frame and re-raises the inner button's click as this view's
 * own OnClicked event, so callers subscribe here rather than to the inner control. The other
 * methods set its look, layout and visibility, and ClearCallbacks drops every subscriber at once.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutlinedButton : ContentView
    {
        public delegate void OnClickedDelegate();
        public event OnClickedDelegate OnClicked;

        public OutlinedButton()
        {
            InitializeComponent();

            // The null-conditional call means a tap with no subscribers does nothing.
            button.OnClicked += () => { OnClicked?.Invoke(); };
        }

        /// <summary>
        /// Raises OnClicked from code, just as a tap would, without going through the inner button.
        /// </summary>
        public void Click() 
        {
            if (OnClicked != null)
                OnClicked();
        }

        /// <summary>
        /// On Android the inner button is also inset by the radius on every side, so a radius of 8
        /// gives a margin of 8.
        /// </summary>
        public void SetCornerRadius(int radius) 
        {
            buttonFrame.CornerRadius = radius;

            // "Fix" the corner radius - on Android the button's edges
            // stick out of the corners for some reason...
            if (Device.RuntimePlatform == Device.Android)
                button.Margin = new Thickness(radius);
        }

        public void SetFontSize(NamedSize size) 
        {
            button.FontSize = Device.GetNamedSize(size, button);
        }

        /// <summary>
        /// Platforms other than iOS and Android keep their current padding.
        /// </summary>
        public void SetPadding(Thickness iosPadding, Thickness androidPadding) 
        {
            if (Device.RuntimePlatform == Device.iOS)
                button.Padding = iosPadding;
            else if (Device.RuntimePlatform == Device.Android)
                button.Padding = androidPadding;
        }

        public void SetLeftIcon(string path) 
        {
            button.LeftIcon = path;
        }

        public void SetLayoutOptions(LayoutOptions verticalLayout, LayoutOptions horizontalLayout) 
        {
            VerticalOptions = verticalLayout;
            HorizontalOptions = horizontalLayout;
        }

        /// <summary>
        /// A null text keeps the current label but still applies the color.
        /// </summary>
        public void SetText(string text, Color color) 
        {
            if (text != null)
                button.Text = text;

            button.TextColor = color;
        }

        /// <summary>
        /// Removes each delegate in the invocation list one by one, which leaves OnClicked null.
        /// </summary>
        public void ClearCallbacks() 
        {
            if (OnClicked == null) return;

            foreach (OnClickedDelegate c in OnClicked.GetInvocationList())
                OnClicked -= c;
        }

        public void Hide() 
        {
            IsVisible = false;
        }

        /// <summary>
        /// Showing the button also resets the frame's border to the dark divider color.
        /// </summary>
        public void Show() 
        {
            buttonFrame.BorderColor = Common.DarkDividerColor;
            IsVisible = true;
        }
    }
}
