/*
 * Decides what the page shows each time it appears, and builds the dashboard view. An
 * Authentication instance is created if none exists. An unapproved user gets a LogoPage pushed, a
 * pending notification request navigates to its page and is cleared, and otherwise the dashboard
 * is built. Building shows a spinner, starts device registration without awaiting it, waits until
 * a connection check succeeds, then swaps in a DashboardLoggedIn view on the main thread.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BaseContentPage
    {
        public static Page PageFromNotifications;

        public DashboardPage()
        {
            InitializeComponent();
        }

        public override async Task Refresh()
        {
            // All four cached models are invalidated before the rebuild, so the new dashboard view
            // does not start from them.
            BaseSingletonModel.InvalidateModel(typeof(Threads));
            BaseSingletonModel.InvalidateModel(typeof(Transactions));
            BaseSingletonModel.InvalidateModel(typeof(BoothItems));
            BaseSingletonModel.InvalidateModel(typeof(BoothStats));

            await this.ShowDashboardAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Authentication.Instance == null)
            {
                Authentication.CreateInstance();
            }
            if (!Authentication.Instance.HasUserApproved)
            {
                this.Navigation.PushAsync(new LogoPage());
            }
            else if (App.ForNotificationWhereToNavigateTo != CommonAcrossPlatforms.NotificationId.Unrecognized)
            {
                MainPage.ShowPageFromNotification(App.ForNotificationWhereToNavigateTo);
                // Resetting to Unrecognized makes the next OnAppearing show the dashboard instead
                // of repeating the notification navigation.
                App.ForNotificationWhereToNavigateTo = CommonAcrossPlatforms.NotificationId.Unrecognized;
            }
            else
            {
                // OnAppearing is synchronous, so the dashboard load is started without being
                // awaited.
                this.ShowDashboardAsync().Forget();
            }
        }

        private async Task ShowDashboardAsync()
        {
            this.spinner.IsVisible = true;
            // Registration runs alongside the connection wait, and its result is not awaited.
            this.RegisterDeviceIdWithBelbenix().Forget();
            NavigationPage.SetHasNavigationBar(this, true);
            base.Title = "Home";
            bool connected = await CheckInternetConnection();
            // The check is repeated until it returns true, and the view is only built after that.
            while (!connected)
            {
                connected = await CheckInternetConnection();
            }
            Common.RunInMainThread(() =>
            {
                var view = new DashboardLoggedIn(async (message, e) =>
                {
                    // A null exception means a plain message shown as an alert; otherwise the
                    // exception is displayed and reported.
                    if (e == null)
                    {
                        await this.DisplayAlert("Error", message, "Ok");
                    }
                    else
                    {
                        DisplayException(message, e);
                        Common.ReportError(e, null);
                    }
                });

                this.content.Content = view;
                this.spinner.IsVisible = false;
            });
        }

        private async Task RegisterDeviceIdWithBelbenix()
        {
            var deviceIdInBelbenix = NotificationsUtil.GetAmazonDeviceIdRegisteredWithBelbenix();
            // Registration runs only if no id is stored, the stored id is empty, or it differs
            // from the current device id. For example, a stored "A" against a current "B"
            // re-registers.
            if (deviceIdInBelbenix == null ||
                deviceIdInBelbenix.Length == 0 ||
                deviceIdInBelbenix != DependencyService.Get<IAmazonDeviceId>().DeviceId)
            {
                await NotificationsUtil.RegisterDeviceIdWithBelbenix(DependencyService.Get<IAmazonDeviceId>().DeviceId);
            }
        }
    }
}
