/*
 * Base page for the app's content pages: the constructor sets the navigation bar icon from a
 * platform service, adds a Refresh toolbar button when the page allows it, and builds an error
 * handler that either logs the user out or shows a single alert. Static flags are shared by every
 * page, so one error popup or one logout covers all pages until `OnAppearing` or
 * `ResetErrorsAndLogoutStatus` clears them. The static helpers navigate on the MainPage's Detail
 * stack, and they report navigation exceptions to App Center Crashes instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace ElneTo
{
    public class BaseContentPage : ContentPage
    {
        public Color TargetBackgroundColor = Color.White;

        protected static bool isUserLoggingOut = false;

        /// <summary>
        /// This is read in the base constructor, so an override runs before the derived constructor
        /// body and must not depend on derived fields.
        /// </summary>
        protected virtual bool CanRefresh => true;

        /// <summary>
        /// Dispatches on substrings of the message: `InvalidAuthToken` logs out once, and
        /// `BoothNotOnline` alerts every time until a logout. Any other error alerts only while
        /// neither flag is set.
        /// </summary>
        private BaseModel.OnErrorHandler ErrorAction;

        private static bool HasShownErrorPopup = false;

        private static bool HasLoggedOutUser = false;

        public BaseContentPage()
        {
            var iconFile = DependencyService.Get<INavUtil>().GetNavBarIcon();		
            if (iconFile != null)
            {
                NavigationPage.SetTitleIconImageSource(this, iconFile);
            }
            if (CanRefresh)
            {
                ToolbarItems.Add(new ToolbarItem("Refresh", Common.GetPathToImage("refresh"), async () => await Refresh()));
            }
            // Every branch sets `HasShownErrorPopup` afterwards. For example, two connection
            // failures in a row show one alert, and the second stays silent until a page appears
            // again.
            ErrorAction = (errMsg) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (errMsg.Contains("InvalidAuthToken") && !HasLoggedOutUser)
                    {
                        HasLoggedOutUser = true;
                        LogoutUser("This app has lost access to Tradeloft. Please log in again.", this);
                    }
                    else if (errMsg.Contains("BoothNotOnline") && !HasLoggedOutUser)
                    {
                        // This alert is not gated by `HasShownErrorPopup`, so it repeats on each
                        // call.
                        DisplayAlert("Warning", "Your booth is offline. Often this means you are missing a credit card number. To modify or view your items you need to put your booth online using the tradeloft website.", "Ok");
                    }
                    else
                    {
                        if (!HasShownErrorPopup && !HasLoggedOutUser)
                        {
                            if (errMsg.Contains("NameResolutionFailure") || errMsg.Contains("ConnectFailure (Connection refused)"))
                            {
                                errMsg += ". Please check your internet connection.";
                            }
                            else if (errMsg.Contains("OfferAcceptFailed"))
                            {
                                errMsg += ". Are all the items you made an offer for still listed?";
                            }
                            DisplayAlert("Error in " + this.GetType().Name, errMsg, "Ok");
                        }
                    }

                    HasShownErrorPopup = true;
                });
            };
        }

        /// <summary>
        /// The default completes after a 1 ms delay; the Refresh toolbar item awaits whatever an
        /// override returns.
        /// </summary>
        public virtual Task Refresh()
        {
            return Task.Delay(1);
        }

        /// <summary>
        /// `IsOnline` is queried again after the alert, so the returned value reflects the state
        /// once the user has dismissed it.
        /// </summary>
        public async Task<bool> CheckInternetConnection()
        {
            if (!DependencyService.Get<IMisc>().IsOnline())
            {
                await DisplayAlert("No connection", "Check your internet connection before proceeding", "Ok");
            }
            return DependencyService.Get<IMisc>().IsOnline();
        }

        /// <summary>
        /// The token is deleted from preferences at once, while the navigation and cleanup are
        /// queued on the main thread.
        /// </summary>
        public static void LogoutUser(string warningMessage, ContentPage currPage)
        {
            LogoLayout.WarningMessage = warningMessage;

            DependencyService.Get<IPrefs>().DeleteNamedPrefs(Common.PrefsName, new string[] { Authentication.AuthTokenKey });
            Common.RunInMainThread(async () =>
            {
                isUserLoggingOut = true;
                try
                {
                    // A failed pop is reported, and the cleanup and the push of `LogoPage` still
                    // go ahead.
                    await currPage.Navigation.PopToRootAsync();
                }
                catch (Exception e)
                {
                    var props = new Dictionary<string, string>{
                        { "location", "BaseContentPage's method LogoutUser" }
                    };
                    Crashes.TrackError(e, props);
                }
                UserInfo.DeleteCurrentUserInfo();
                // These four cached models are invalidated so the next user does not see the
                // previous user's data.
                BaseSingletonModel.InvalidateModel(typeof(Threads));
                BaseSingletonModel.InvalidateModel(typeof(Transactions));
                BaseSingletonModel.InvalidateModel(typeof(BoothItems));
                BaseSingletonModel.InvalidateModel(typeof(BoothStats));
                Authentication.DeleteInstance();
                await NavigateTo(currPage.Navigation, new LogoPage());
            });
        }

        public static void ResetErrorsAndLogoutStatus(ContentPage currPage)
        {
            HasLoggedOutUser = false;
            HasShownErrorPopup = false;
        }

        public void DisplayException(string message, Exception exception)
        {
            Common.RunInMainThread(async () =>
            {
                await DisplayAlert("Error", message + (exception?.Message != null ? " due to the following error:\n " + exception.Message : ""), "Ok");
            });
        }

        protected override void OnAppearing()
        {

            base.OnAppearing();
            HasShownErrorPopup = false;

        }
        /// <summary>
        /// A MainPage that is not `MainPage` causes an invalid cast, which is caught and reported
        /// like any push failure; callers never see an exception.
        /// </summary>
        public static async Task NavigateTo(INavigation navigation, Page targetPage)
        {
            try
            {
                // The navigation argument is ignored; pages are always pushed onto the Detail stack of the
                // MainPage.
                await ((MainPage)Application.Current.MainPage).Detail.Navigation.PushAsync(targetPage);
            }catch (Exception e)
            {
                var props = new Dictionary<string, string>{
                    { "location", "BaseContentPage's method NavigateTo" },
                    { "pageTryingToNavigateTo", targetPage.GetType().Name }
                };
                Crashes.TrackError(e, props);
            }
        }

        public static async Task GoBackOnePage(ContentPage page)
        {
            try
            {
                // The pop happens only with at least two pages, so the root page is never popped.
                if (page.Navigation.NavigationStack.Count > 1)
                {
                    await page.Navigation.PopAsync();
                }
            }
            catch (Exception e)
            {
                var props = new Dictionary<string, string>{
                    { "location", "BaseContentPage's method GoBackOnePage" },
                    { "currentPage", page.GetType().Name }
                };
                Crashes.TrackError(e, props);
            }
        }
        /// <summary>
        /// Removes `numPages - 1` pages just below the top, then pops the top page. For example,
        /// with numPages 3 and stack [A,B,C,D], the loop removes C and then B, and the pop leaves
        /// [A]. The `&gt;= 1` check keeps index 0 from being removed.
        /// </summary>
        public static async Task GoBack(ContentPage page, int numPages)
        {
            if (numPages <= 0)
            {
                return;
            }

            for (int i = 0; i < numPages - 1; i++)
            {
                if (page.Navigation.NavigationStack.Count - 2 >= 1)
                {
                    page.Navigation.RemovePage(page.Navigation.NavigationStack[page.Navigation.NavigationStack.Count - 2]);
                }
            }
            await page.Navigation.PopAsync();
        }
    }
}
