using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ElneTo
{
    /// <summary>
    /// The app's root: the menu is the Master, and the Detail is a NavigationPage holding the page
    /// chosen from it, the dashboard at first.
    /// </summary>
    public class MainPage : MasterDetailPage
    {
        /// <summary>
        /// The menu row label of each page the menu opens, so the row of the page shown can be
        /// highlighted.
        /// </summary>
        Dictionary<string, Label> menuLabels = new Dictionary<string, Label>();

        public MainPage()
        {
            var menu = new StackLayout
            {
                Padding = new Thickness(Common.ListSidePadding, 20, Common.ListSidePadding, 0),
                Spacing = 10,
                BackgroundColor = Color.White
            };
            menu.Children.Add(BuildMenuRow("Home", () => new DashboardPage()));
            menu.Children.Add(BuildMenuRow("Booth", () => new BoothPage()));
            menu.Children.Add(BuildMenuRow("Orders", () => new TabbedOrdersPage()));
            menu.Children.Add(BuildMenuRow("Bmail", () => new TabbedBmailPage()));
            menu.Children.Add(BuildMenuRow("About", () => new AboutInfoPage()));
            menu.Children.Add(BuildMenuRow("Log out", null));

            Master = new ContentPage
            {
                Title = "Menu",
                BackgroundColor = Color.White,
                Content = new ScrollView { Content = menu }
            };
            ShowInDetail("Home", new DashboardPage());
        }

        /// <summary>
        /// A null page maker makes the row log the user out.
        /// </summary>
        View BuildMenuRow(string text, Func<Page> makePage)
        {
            var row = Common.BuildNavButtonLayout(text, null);
            menuLabels[text] = (Label)row.Children[1];

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (sender, e) =>
            {
                if (makePage == null)
                {
                    IsPresented = false;
                    // A null message makes the logo page show its default warning.
                    BaseContentPage.LogoutUser(null, (ContentPage)((NavigationPage)Detail).CurrentPage);
                }
                else
                {
                    ShowInDetail(text, makePage());
                }
            };
            row.GestureRecognizers.Add(tapGesture);
            return row;
        }

        void ShowInDetail(string menuText, Page page)
        {
            Detail = new NavigationPage(page);
            foreach (var entry in menuLabels)
            {
                entry.Value.TextColor = entry.Key == menuText ? Common.TextHightlightForMasterDetail : Common.DarkTextColor;
            }
            IsPresented = false;
        }

        public static void ShowDashboard()
        {
            ((MainPage)Application.Current.MainPage).ShowInDetail("Home", new DashboardPage());
        }

        /// <summary>
        /// Opens the page a notification is about on top of the current page; a notification of
        /// another kind shows the dashboard.
        /// </summary>
        public static void ShowPageFromNotification(CommonAcrossPlatforms.NotificationId notificationId)
        {
            Page page = null;
            if (notificationId == CommonAcrossPlatforms.NotificationId.NewBmail)
            {
                page = new TabbedBmailPage();
            }
            else if (notificationId == CommonAcrossPlatforms.NotificationId.NewTransaction)
            {
                page = new TabbedOrdersPage();
            }
            if (page == null)
            {
                ShowDashboard();
                return;
            }

            DashboardPage.PageFromNotifications = page;
            BaseContentPage.NavigateTo(((MainPage)Application.Current.MainPage).Detail.Navigation, page).Forget();
        }
    }
}
