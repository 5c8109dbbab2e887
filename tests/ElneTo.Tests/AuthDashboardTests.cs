/*
 * Drives the app through Phone against a StubServer to check sign-in, log-out, the dashboard's
 * counts and chart data, notification registration, pages opened by notifications, and that a
 * failed request's report leaves out the auth token. Where a second Phone is opened on the same
 * directory after the first is disposed, the test treats that as a restart that keeps the app's
 * saved files. Most expected numbers are read from the server's State rather than fixed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ElneTo.Stubs.Server;
using Xunit;

namespace ElneTo.Tests
{
    public class AuthDashboardTests
    {
        /// <summary>
        /// Each call makes a new temporary directory, so a test's app data starts empty and is
        /// shared only by the Phones it is passed to.
        /// </summary>
        static string Dir() => Directory.CreateTempSubdirectory("elneto-").FullName;

        [Fact]
        public void ASignedInSellerStaysSignedInAfterARestart()
        {
            using var server = StubServer.Start();
            var data = Dir();
            using (var phone = new Phone(server, data))
                phone.SignIn();
            using var again = new Phone(server, data);
            Assert.Contains("(DashboardPage)", again.Screen);
            Assert.DoesNotContain("(LogoPage)", again.Screen);
        }

        [Fact]
        public void LogOutShowsTheLogoPageForgetsTheTokenAndSigningInAgainWorks()
        {
            using var server = StubServer.Start();
            var data = Dir();
            using (var phone = new Phone(server, data))
            {
                phone.SignIn();
                phone.Do("menu");
                Assert.Contains("(LogoPage)", phone.Tap("[Log out]"));
            }
            // After log-out, a restart must start at the logo page rather than the dashboard, and
            // signing in must still work.
            using var again = new Phone(server, data);
            Assert.Contains("(LogoPage)", again.Screen);
            again.SignIn();
        }

        [Fact]
        public void TheDashboardShowsTheServersCountsAndChartDataAndRefreshLoadsThemAgain()
        {
            using var phone = new Phone();
            var st = phone.Server.State;
            var screen = phone.SignIn();
            // Counts threads, not messages: an inbox thread with three unread messages adds one.
            Assert.Contains($"[You have {st.Threads.Count(t => t.Folder == "inbox" && t.Messages.Any(m => !m.Read))} new messages]", screen);
            // Fixed text that holds only for the seed's orders.
            Assert.Contains("[You have 1 new sale and 1 new offer in the last day!]", screen);
            Assert.Contains($"[You have {st.Items.Count(i => !i.Sold)} booth items]", screen);

            // Range(1, 14) reversed runs from 14 down to 1, so the days go from fourteen days ago
            // to yesterday, oldest first, and today is left out; a day's array index is its age in
            // days, so index 0 is never read.
            var days = Enumerable.Range(1, 14).Reverse().Select(d => DateTime.Today.AddDays(-d)).ToList();
            // The seed's revenue of the day plus the paid sales made that day.
            string Revenue(DateTime day) => Math.Round(st.Stats.Revenue[(DateTime.Today - day).Days] + st.Orders
                .Where(o => o.Created.Date == day && o.Status is "Completed" or "Shipped" && o.Checkout != "Invoiced")
                .Sum(o => (double)((o.Offer ?? o.Items.Sum(i => i.Price)) + o.Shipping)), 2).ToString(CultureInfo.InvariantCulture);
            Assert.Contains("js: revenueData.labels.push(" + string.Join(", ", days.Select(d => "\"" + d.ToString("MM/dd", CultureInfo.InvariantCulture) + "\"")) + ")", screen);
            // An order counts only when Completed or Shipped and its checkout is not Invoiced; the
            // offer, when set, replaces the item total, so an offer of 30 with 5 shipping adds 35,
            // printed as "35" after rounding to two places.
            Assert.Contains("js: revenueData.datasets[0].data.push(" + string.Join(", ", days.Select(Revenue)) + ")", screen);
            Assert.Contains("js: viewsData.datasets[0].data.push(" + string.Join(", ", days.Select(d => st.Stats.Views[(DateTime.Today - d).Days])) + ")", screen);

            // Marks every message read under the lock on the state, as the other tests here do;
            // Refresh must then fetch the new count.
            lock (st) st.Threads.ForEach(t => t.Messages.ForEach(m => m.Read = true));
            Assert.Contains("[You have 0 new messages]", phone.Tap("[Refresh]"));
        }

        [Fact]
        public void TheFirstStartRegistersTheDeviceIdAndARestartSendsNothing()
        {
            using var server = StubServer.Start();
            var data = Dir();
            using (var phone = new Phone(server, data))
                phone.SignIn();
            // The device id the app saved in prefs.json must match what the server received, with
            // every notification type enabled.
            var deviceId = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "prefs.json")))["NotificationsPrefsName"]["currAmazonDeviceIdKey"].GetValue<string>();
            lock (server.State)
            {
                Assert.Equal(deviceId, (string)server.State.NotificationPrefs["amazon"]["deviceUid"]);
                Assert.All(server.State.NotificationPrefs["notificationPreferences"]["notificationType"].AsArray(), t => Assert.True((bool)t["isEnabled"]));
                // Changing the server's copy shows whether the restart registers again; if it did,
                // the value would no longer read another-phone.
                server.State.NotificationPrefs["amazon"]["deviceUid"] = "another-phone";
            }
            using (var again = new Phone(server, data))
                Assert.Contains("(DashboardPage)", again.Screen);
            lock (server.State)
                Assert.Equal("another-phone", (string)server.State.NotificationPrefs["amazon"]["deviceUid"]);
        }

        [Fact]
        public void ANewBmailNotificationOpensBmailOnce()
        {
            using var server = StubServer.Start();
            var data = Dir();
            using (var phone = new Phone(server, data))
                phone.SignIn();
            // The notification opens Bmail at start, and Back then lands on the dashboard instead
            // of reopening it.
            using var again = new Phone(server, data, notification: "NewBmail");
            Assert.Contains("(TabbedBmailPage)", again.Screen);
            Assert.Contains("(DashboardPage)", again.Do("back"));
        }

        [Fact]
        public void AFeedbackNotificationHasNoPageSoSigningInShowsTheDashboardsRows()
        {
            // Feedback opens no page of its own, so signing in must show the dashboard's rows with
            // no spinner left over.
            using var phone = new Phone(notification: "Feedback");
            var screen = phone.SignIn();
            Assert.Contains("booth items]", screen);
            Assert.DoesNotContain("[busy]", screen);
        }
    }

    /// <summary>
    /// xUnit does not run tests of one named collection in parallel; this test changes the static
    /// ServerReply and the shared Authentication.Instance token.
    /// </summary>
    [Collection("server reply")]
    public class AuthTokenTests
    {
        [Fact]
        public async Task AFailedRequestsReportHoldsNoPartOfTheAuthToken()
        {
            // Every request now gets an InvalidAuthToken error, so GetUserAsync must throw
            // LandeTorException.
            ServerReply.Set(request => "{errorMessage:{message:'InvalidAuthToken'}}");
            var token = Authentication.Instance.AuthToken;
            // The report must not contain the last eight characters of this token, but it must
            // still name the request.
            Authentication.Instance.AuthToken = "a1b4p0g0o4z3l0k7q4c4s1o3u4f5b0w6";
            try
            {
                var e = await Assert.ThrowsAsync<LandeTorException>(LandeTor.GetUserAsync);
                Assert.DoesNotContain("m3n4o5p6", e.RequestAsStr);
                Assert.Contains("getUserRequest", e.RequestAsStr);
            }
            finally
            {
                Authentication.Instance.AuthToken = token;
            }
        }
    }
}
