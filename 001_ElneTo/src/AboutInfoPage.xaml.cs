/*
 * Builds a static about screen that cannot be refreshed. It joins a bold lead-in and a body
 * paragraph into one formatted label. It makes the support link label open its own text in the
 * platform browser when tapped. It then adds three centered labels showing the app version, the
 * screen size and the device description.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutInfoPage : BaseContentPage
    {
        /// <summary>
        /// Always false, so this page never takes part in the base page's refresh handling.
        /// </summary>
        protected override bool CanRefresh
        {
            get { return false; }
        }

        public AboutInfoPage()
        {
            // Must run first: aboutBelbenix, linkToSupport and aboutOther come from the XAML and
            // are null until it does.
            InitializeComponent();

            FormattedString f = new FormattedString();
            // Bold lead-in in the button color; its trailing space keeps it from running into the
            // next span's first word.
            f.Spans.Add(new Span() { Text = "Marketplace.example ",
                                    ForegroundColor = Common.ButtonColor,
                                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                    FontAttributes = FontAttributes.Bold
                                });
            // Body text in the dark text color and the same small size; it ends with a colon so it
            // reads straight into the support link label below it.
            f.Spans.Add(new Span()
            {
                Text = "is an online marketplace that empowers entrepreneurs to build a sustainable business based on repeat customers. " +
                        "Our product is built by entrepreneurs, for entrepreneurs – we understand what it means to be too busy to sweat the small stuff. " +
                        "We aim to remove the technical expertise needed to build a profitable online business, making the joys of entrepreneurship accessible for all.\n\n" +
                        "Experience has proven to us that listening to our sellers' feedback is the best opportunity we have to consistently improve our product. " +
                        "That's why we've developed various tools over the years to make online selling easy. Our business relies on making successful sellers, " +
                        "so it's not a coincidence that the tools we offer can be customized to fit our sellers' needs.\n\n" +
                        "If you have any questions or comments, please don't hesitate to contact us: ",
                ForegroundColor = Common.DarkTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            });

            aboutBelbenix.FormattedText = f;

            // Must create new tapGestureRecognizer every time so it is easier to 
            // do it in the .cs file instead of in the .xaml
            var tapGestureRecognizer = new TapGestureRecognizer();

            // Opens whatever URL the label shows in the platform's browser (INavUtil).
            tapGestureRecognizer.Tapped += (sender, e) =>
            {
                // The text is read when the tap happens, not when the handler is set up, so
                // whatever the label shows at that moment is the address opened.
                DependencyService.Get<INavUtil>().Browse(linkToSupport.Text);
            };

            linkToSupport.GestureRecognizers.Add(tapGestureRecognizer);

            // Children are added in order, so the version appears above the screen size and the
            // device description.
            aboutOther.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "App Version " + App.AppVersion,
                TextColor = Common.DarkTextColor,
                FontSize = Util.FontSize(NamedSize.Medium)  //Label font sizes do not work well on Samsungs
            });

            // Width and height are joined with an "x", e.g. 360 and 640 give "360x640 dip".
            aboutOther.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand, 
                Text = App.ScreenWidth + "x" + App.ScreenHeight + " dip", 
                TextColor = Common.DarkTextColor,
                FontSize = Util.FontSize(NamedSize.Medium)  //Label font sizes do not work well on Samsungs
            });

            // Centers wrapped lines too, since a long descriptor may take more than one line.
            aboutOther.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand, 
                HorizontalTextAlignment = TextAlignment.Center,
                Text = App.DeviceDescriptor,
                TextColor = Common.DarkTextColor,
                FontSize = Util.FontSize(NamedSize.Medium)  //Label font sizes do not work well on Samsungs
            });
        }
    }
}
