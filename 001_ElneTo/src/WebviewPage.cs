/*
 * Shows the given URL in a scrollable HybridWebView, building a new view and replacing the content
 * each time the page appears.
 */
using Xamarin.Forms;

namespace ElneTo
{
    public class WebviewPage : ContentPage
    {
        string url;

        public WebviewPage(string url)
        {
            this.url = url;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Content = new HybridWebView
            {
                SourceURL = url,
                ScrollEnabled = true
            };
        }
    }
}
