/*
 * Builds the app's root page and, on iOS only, animates the detail page whenever the side menu
 * opens or closes. The constructor gets the page from GetMainPage, which starts App Center
 * analytics and crash reporting before creating it. It then hooks IsPresentedChanged and only
 * afterwards assigns MainPage. The public static fields are plain mutable globals with no locking,
 * readable from anywhere in the app.
 */
using System;

using Xamarin.Forms;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace ElneTo {
    public class App : Application {
        public static int ScreenWidth;
        public static int ScreenHeight;
        public static double Scale;
        public static string DeviceDescriptor;
        public static string AppVersion;
        public static string Language =  null;
        public static bool IsAndroid = false;
        public static NavigationPage LastNavigationPage;
        public static CommonAcrossPlatforms.NotificationId ForNotificationWhereToNavigateTo = CommonAcrossPlatforms.NotificationId.Unrecognized;

        MasterDetailPage mdPage;
        public App() {
            mdPage = GetMainPage();
            // When the menu opens, the detail bar turns gray, the page background turns black and
            // the content fades to half opacity so the black shows through. Content still at the
            // default background gets white after the fade. Closing restores each page's
            // TargetBackgroundColor and fades back to full opacity.
            mdPage.IsPresentedChanged += async delegate {
                if (Device.RuntimePlatform == Device.iOS) {
                    if (mdPage.IsPresented) {
                        // This branch casts directly, so a current page that is not a ContentPage
                        // throws here. The closing branch uses as and, for a page that is not a
                        // BaseContentPage, restores only the bar color.
                        ContentPage currentPage = (ContentPage)((NavigationPage)mdPage.Detail).CurrentPage;
                        ((NavigationPage)mdPage.Detail).BarBackgroundColor = Color.FromRgb(127, 127, 127);
                        currentPage.BackgroundColor = Color.Black;
                        await currentPage.Content.FadeTo(0.5, 250);
                        if (currentPage.Content.BackgroundColor == Color.Default) {
                            currentPage.Content.BackgroundColor = Color.White;
                        }
                    } else {
                        BaseContentPage currentPage = ((NavigationPage)mdPage.Detail).CurrentPage as BaseContentPage;
                        ((NavigationPage)mdPage.Detail).BarBackgroundColor = Color.White;
                        if (currentPage != null) {
                            currentPage.BackgroundColor = currentPage.TargetBackgroundColor;
                            currentPage.Content.BackgroundColor = currentPage.TargetBackgroundColor;
                            await currentPage.Content.FadeTo(1, 250);
                        }
                    }
                }
            };

            MainPage = mdPage;
        }

        public static MasterDetailPage GetMainPage() {
            // Runs on every call, so calling GetMainPage again also calls AppCenter.Start again,
            // besides building a new MainPage.
            AppCenter.Start("android=ANDROID_APP_SECRET;" +
                    "ios=IOS_APP_SECRET;",
                typeof(Analytics), typeof(Crashes));
            return new MainPage();
        }
    }
}
