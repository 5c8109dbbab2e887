/*
 * Builds the signed-in dashboard. Rows for messages, orders and booth items appear with loading
 * text and are then filled in from async data. After that, two line charts of booth revenue and
 * views are drawn by handing generated JavaScript to the graphs view. The constructor starts
 * CustomizeUIForUserAsync without awaiting it, and that runs SetupUpdates, SetupGraphsAsync and
 * the notification labels in that order. SetupUpdates stores the current user in userInfo for
 * SetupGraphsAsync to reuse, and failures go to the caller's onError callback.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Globalization;
using System.Linq;
using Xamarin.Forms.Xaml;

namespace ElneTo {
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class DashboardLoggedIn : ContentView {
    /// <summary>
    /// Takes a user-facing message and the exception behind it; the exception is null for the
    /// no-booth notice in SetupGraphsAsync.
    /// </summary>
    Action <string, Exception> onError;
    /// <summary>
    /// Filled by SetupUpdates; SetupGraphsAsync fetches the user itself only when this is still
    /// null.
    /// </summary>
    UserInfo userInfo;

    public DashboardLoggedIn(Action<string, Exception> onError) {
      InitializeComponent();

      // make nested pages say "Home" rather than "Welcome!" on the back button
      NavigationPage.SetBackButtonTitle(this, "Home");
      this.onError = onError;

      // once we know what type of user this is, tweak the ui to be more relevant
      CustomizeUIForUserAsync().Forget();
    }

    /// <summary>
    /// The order matters because SetupGraphsAsync reuses the user found by SetupUpdates; an
    /// exception not caught inside SetupUpdates ends this chain before the graphs and labels are
    /// set.
    /// </summary>
    async Task CustomizeUIForUserAsync() {
      await SetupUpdates();
      await SetupGraphsAsync();
      ShowNotificationInfoFromPrefs();
    }
    
    public void ShowNotificationInfoFromPrefs() {
      // for testing/debugging, to see what values we're getting from native
      amazonId.Text = $"Amazon Device ID: {DependencyService.Get<IAmazonDeviceId>().DeviceId}";
      amazonIdRegisteredWithBelbenix.Text = $"Cloud Id: {NotificationsUtil.GetAmazonDeviceIdRegisteredWithBelbenix()}";
      // Reads the stored value from the notifications prefs store and shows it with no prefix.
      gcmId.Text = DependencyService.Get<IPrefs>().GetPref("gcmIdUsedToCreateAmazonDeviceIdKey", Common.NotificationsPrefsName);
      authToken.Text = "AuthToken: authTokenKey";
    }
    
    async Task SetupUpdates() {
      // Each row gets one callback that removes that same row from updates and one that opens the
      // related page; the lambdas capture their own row variable.
      UpdateRow messagesRow = new UpdateRow();
      messagesRow.Configure(
        "Loading new messages...",
        "",
        "",
        () => { updates.Children.Remove(messagesRow); },
        () => { Navigation.PushAsync(new TabbedBmailPage()); },
        default(Color)
      );
      updates.Children.Add(messagesRow);
      UpdateRow transactionsRow = new UpdateRow();
      transactionsRow.Configure(
        "Loading new orders...",
        "",
        "",
        () => { updates.Children.Remove(transactionsRow); },
        () => { Navigation.PushAsync(new TabbedOrdersPage()); },
        default(Color)
      );
      updates.Children.Add(transactionsRow);
      UpdateRow itemsRow = new UpdateRow();
      itemsRow.Configure(
        "Loading booth items...",
        "",
        "",
        () => { updates.Children.Remove(itemsRow); },
        () => { Navigation.PushAsync(new BoothPage()); },
        default(Color)
      );
      updates.Children.Add(itemsRow);

      // grab transactions data
      try {
        // Each section fetches the user inside its own try, so a failure here still lets the booth
        // items section run.
        userInfo = await UserInfo.GetCurrentUserAsync();
        // Without a booth the row says there are no transactions, and no transactions are fetched.
        if (!userInfo.UserHasBooth) {
          transactionsRow.UpdateText("You have ", "no transactions", "", Common.OrdersColor);
        }
        else {
          Transactions transactions = await Transactions.GetInstanceAsync();
          string labelText = transactions.GetNewTransactionsText();

          transactionsRow.UpdateText("You have ", labelText, "", Common.OrdersColor);
        }
      }
      catch (Exception e) {
        onError("Unable to get transaction information", e);
      }
      
      // grab booth items
      try {
        userInfo = await UserInfo.GetCurrentUserAsync();
        if (!userInfo.UserHasBooth) {
          itemsRow.UpdateText("You have ", "no booth items", "", Common.BoothColor);
        }
        else {
          BoothItems itemsInfo = await BoothItems.GetInstanceAsync();
          // An offline booth is shown in red in place of its item count.
          if (itemsInfo.IsBoothOffline) {
            itemsRow.UpdateText("", "Your booth is offline", "", Color.Red);
          }
          else {
            int numItems = itemsInfo.TotalNumBoothItems;
            itemsRow.UpdateText("You have ", numItems + " booth items", "", Common.BoothColor);
          }
        }
      }
      catch (Exception e) {
        onError("Unable to get booth items", e);
        // Booth item failures are also passed to Common.ReportError, while transaction failures
        // only reach onError.
        Common.ReportError(e);
      }
      
      // grab unread message count
      Threads threadsInfo = await Threads.GetInstanceAsync();
      int unreadMessages = threadsInfo.UnreadMessages;
      // Only counts above the InvalidNumUnreadMessages sentinel are shown; anything else gives the
      // red unavailable text.
      if (unreadMessages > Threads.InvalidNumUnreadMessages) {
        messagesRow.UpdateText("You have ", unreadMessages + " new messages", "", Common.BmailColor);
      }
      else {
        messagesRow.UpdateText("", "Unread messages count unavailable", "", Color.Red);
      }
    }
    
    async Task SetupGraphsAsync() {
      if (userInfo == null) {
        userInfo = await UserInfo.GetCurrentUserAsync();
      }
      
      // grab booth data
      BoothStats stats;
      try {
        if (!userInfo.UserHasBooth) {
          // With no booth the graphs are never configured, and the message goes out with a null
          // exception.
          onError("Please create a booth on shopsite.example to use all the features of this app", null);
          return;
        }
        stats = await BoothStats.GetInstanceAsync();
      }
      catch (Exception e) {
        onError("Please try refreshing; we were unable to get your booth's revenue and item views", e);
        return;
      }

      // generate html5 graphs of booth data
      string javascriptCommands = "";
      int maxViews = 0;
      // Counting down from NumDays to 1 pushes the days oldest first and ends at yesterday. For
      // example, with NumDays = 7 the days run from Today-7 to Today-1, and today is left out.
      for (int numDaysFromToday = BoothStats.NumDays; numDaysFromToday > 0; numDaysFromToday--) {
        // DateTime.Today carries a midnight time, so the dictionary lookups below match only keys
        // at midnight of that day.
        var day = DateTime.Today.Subtract(TimeSpan.FromDays(numDaysFromToday));

        // x axis = date
        javascriptCommands += "revenueData.labels.push(\"" + day.ToString("MM/dd", CultureInfo.InvariantCulture) + "\");";
        javascriptCommands += "viewsData.labels.push(\"" + day.ToString("MM/dd", CultureInfo.InvariantCulture) + "\");";

        // y axis = revenue, or views
        if (stats.Revenues.ContainsKey(day)) {
          // The invariant culture keeps a '.' decimal point, so the pushed number is valid
          // JavaScript in any locale.
          javascriptCommands += "revenueData.datasets[0].data.push(" + stats.Revenues[day].ToString(CultureInfo.InvariantCulture) + ");";
        }
        else {
          javascriptCommands += "revenueData.datasets[0].data.push(0);";
        }
        if (stats.BoothViews.ContainsKey(day)) {
          javascriptCommands += "viewsData.datasets[0].data.push(" + stats.BoothViews[day] + ");";
          maxViews = Math.Max(maxViews, stats.BoothViews[day]);
        }
        else {
          javascriptCommands += "viewsData.datasets[0].data.push(0);";
        }
      }
      string scaleOverrideOptions = "";
      // Two steps of width ceil(maxViews/2)+1 keep the axis top above the peak. For example,
      // maxViews 5 gives width 4 and a top of 8, maxViews 4 gives width 3 and a top of 6, and
      // maxViews 0 gives width 1 and a top of 2.
      scaleOverrideOptions =
        "scaleOverride: true," +
        "scaleSteps: 2," +
        "scaleStepWidth: " + ((maxViews / 2) + (maxViews % 2) + 1) + "," + // add one to cover rounding down when we divide by 2
        "scaleStartValue: 0,";
      javascriptCommands +=
        "var revenueCanvas = document.getElementById(\"revenueChart\").getContext(\"2d\");" +
        "revenueChart = new Chart(revenueCanvas).Line(revenueData, {" +
          "bezierCurve: true," +
          "maintainAspectRatio: false," +
          "scaleLabel: \"$<%=parseFloat(value).toFixed(2)%>\"," +
          "responsive: true," +
          "showTooltips: false," +
          "scaleFontSize: 10," +
        "});";
      // Only the views chart gets the fixed scale; the revenue chart scales on its own and labels
      // values with two decimals.
      javascriptCommands +=
        "var viewsCanvas = document.getElementById(\"viewsChart\").getContext(\"2d\");" +
        "viewsChart = new Chart(viewsCanvas).Line(viewsData, {" +
          "bezierCurve: true," +
          "maintainAspectRatio: false," +
          "scaleLabel: \" <%=parseFloat(value).toFixed(0)%>\"," +
          scaleOverrideOptions +
          "responsive: true," +
          "showTooltips: false," +
          "scaleFontSize: 10," +
        "});";
      
      graphs.JavascriptToRun = javascriptCommands;
      graphs.SourceURL = "chart.html";
    }
  }
}
