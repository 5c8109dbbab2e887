using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogInPage : ContentPage
    {
        /// <summary>
        /// Guards against opening the dashboard twice, since both the started and loaded events can
        /// report the same URL.
        /// </summary>
        private bool ApiAuthComplete;
        public LogInPage(string loginUrl)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Fixed Safebutton area being removed when keyboard displayed (for tabbar bottom)
            var app = Xamarin.Forms.Application.Current;
            // Resize mode keeps the bottom safe area when the soft keyboard opens on Android.
            var onAndroid = app.On<Xamarin.Forms.PlatformConfiguration.Android>();
            onAndroid.UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

            ApiAuthComplete = false;

            // Android has a leftover login artifact that will enable success so just clear the cache in the beginning
            // iOS requires you clear it prior to loading the login page otherwise will load as a paid seller
            DependencyService.Get<IWebViewUtil>().ClearWebViewCache();

            // The source and handlers are set only after the cache clear so no stale session is
            // picked up.
            webview.SourceURL = loginUrl;
            webview.OnPageStarted += (url) =>
            {
                Util.Debug("OnPageStarted " + url);
                HandleApiAuthSuccess(url);
            };

            // iOS also checks on page loaded, so a success URL seen only after loading is still
            // caught.
            if (Device.RuntimePlatform == Device.iOS)
            {
                webview.OnPageLoaded += (url) =>
                {
                    Util.Debug("PageLoaded " + url);
                    HandleApiAuthSuccess(url);
                };
            }
        }

        void HandleApiAuthSuccess(string url)
        {
            // A URL containing "api_success" marks approval; old user info is dropped before the
            // new token is saved.
            if (url.Contains("api_success") && !ApiAuthComplete)
            {
                UserInfo.DeleteCurrentUserInfo();
                Authentication.Instance.SaveAuthToken();
                Authentication.Instance.HasUserApproved = true;
            }

            // Also runs when approval was already set before this page, so a prior approval skips
            // straight to the dashboard.
            if (Authentication.Instance.HasUserApproved && !ApiAuthComplete)
            {
                BaseContentPage.ResetErrorsAndLogoutStatus(this);
                MainPage.ShowDashboard();
                ApiAuthComplete = true;
            }
        }
    }
}
