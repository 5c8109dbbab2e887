using Xamarin.Forms;

namespace ElneTo
{
    /// <summary>
    /// A button drawn by the platform renderer: an optional left icon beside a text. The renderer
    /// calls RaiseOnClicked when the button is tapped.
    /// </summary>
    public class BasicButton : View
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(BasicButton), default(string));

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create("TextColor", typeof(Color), typeof(BasicButton), Color.Default);

        public static readonly BindableProperty LeftIconProperty =
            BindableProperty.Create("LeftIcon", typeof(FileImageSource), typeof(BasicButton), default(FileImageSource));

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create("FontSize", typeof(double), typeof(BasicButton), 0d,
                                    defaultValueCreator: bindable => Device.GetNamedSize(NamedSize.Default, typeof(Label)));

        public static readonly BindableProperty TextAlignProperty =
            BindableProperty.Create("TextAlign", typeof(TextAlignment), typeof(BasicButton), TextAlignment.Center);

        public static readonly BindableProperty IsOnlyImageProperty =
            BindableProperty.Create("IsOnlyImage", typeof(bool), typeof(BasicButton), false);

        public static readonly BindableProperty LeftIconAspectRatioProperty =
            BindableProperty.Create("LeftIconAspectRatio", typeof(double), typeof(BasicButton), 0d);

        public static readonly BindableProperty PaddingProperty =
            BindableProperty.Create("Padding", typeof(Thickness), typeof(BasicButton), default(Thickness));

        public delegate void OnClickedDelegate();
        public event OnClickedDelegate OnClicked;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Color.Default leaves the platform's text colour in place.
        /// </summary>
        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        /// <summary>
        /// A string assigned here becomes a FileImageSource naming that file.
        /// </summary>
        public FileImageSource LeftIcon
        {
            get { return (FileImageSource)GetValue(LeftIconProperty); }
            set { SetValue(LeftIconProperty, value); }
        }

        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public TextAlignment TextAlign
        {
            get { return (TextAlignment)GetValue(TextAlignProperty); }
            set { SetValue(TextAlignProperty, value); }
        }

        /// <summary>
        /// True when the button shows only its icon, sized to the button.
        /// </summary>
        public bool IsOnlyImage
        {
            get { return (bool)GetValue(IsOnlyImageProperty); }
            set { SetValue(IsOnlyImageProperty, value); }
        }

        /// <summary>
        /// Width over height of the icon; 0 keeps the image's own proportions.
        /// </summary>
        public double LeftIconAspectRatio
        {
            get { return (double)GetValue(LeftIconAspectRatioProperty); }
            set { SetValue(LeftIconAspectRatioProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        /// <summary>
        /// With no subscribers the call does nothing.
        /// </summary>
        public void RaiseOnClicked()
        {
            if (OnClicked != null)
            {
                OnClicked();
            }
        }
    }
}
