/*
 * Popup that shows an offline-booth message. When the message holds exactly one http or https URL,
 * the URL moves out of the text into a separate tappable label that opens it with the system
 * launcher.
 */
using System;
using System.Text.RegularExpressions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    public partial class OfflineBoothPopup : PopupPage
    {
        public OfflineBoothPopup(string message)
        {
            InitializeComponent();
            
            ok.SetText("Ok", Color.Black);
            ok.OnClicked += async () => {
                await Navigation.PopPopupAsync();
            };

            // The host must contain a dot, and the URL must end in a word character or one of
            // @?^=%&/~+#-, so a period that ends the sentence stays in the explanation text.
            var matches = new Regex(@"(http|https)://([\w_-]+(?:(?:\.[\w_-]+)+))([\w.,@?^=%&:/~+#-]*[\w@?^=%&/~+#-])?")
                .Matches(message);
            if (matches.Count == 1)
            {
                var groups = matches[0].Groups;
                explanation.Text = message.Replace(groups[0].Value, "");
                url.IsVisible = true;
                url.Text = groups[0].Value;

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += async (sender, e) =>
                {
                    await Launcher.OpenAsync(new Uri(url.Text));
                };
                url.GestureRecognizers.Add(tapGestureRecognizer);
            }
            else
            {
                // With zero URLs, or with several, the message is shown whole and the url label is
                // left as it is.
                explanation.Text = message;
            }
        }
    }
}
