/*
 * Drives the booth list and the item summary through helpers that read rows off the text screen.
 * The tests cover paging ten items at a time, searching, deleting, reserving, publishing during
 * and after a vacation, duplicating, an offline booth, and actions on an item already gone from
 * the server. Expected rows come from the stub's State and its ListingStatus, and the checks look
 * at both the screen and the changed State.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ElneTo.Tests
{
    static class BoothScreen
    {
        /// <summary>Opens the booth from the menu, signed in.</summary>
        public static string OpenBooth(this Phone phone)
        {
            phone.SignIn();
            phone.Do("menu");
            return phone.Tap("[Booth]");
        }

        /// <summary>The titles of the list rows shown, in order.</summary>
        public static string[] Rows(this Phone phone) =>
            phone.Screen.Split('\n').Where(l => Regex.IsMatch(l, @"^\s*\d+ \| ")).Select(l => l.Split(" · ")[1]).ToArray();

        /// <summary>Runs the context action of the row with that title.</summary>
        public static string ActOn(this Phone phone, string title, string action)
        {
            // A row line starts with its number and " | ", and its fields are joined by " · " with
            // the title second; the lines under a row, up to the next row, hold its actions, each
            // led by the number to tap.
            var lines = phone.Screen.Split('\n');
            // If no row has that title, FindIndex gives -1 and the search below starts at the top
            // of the screen.
            int row = System.Array.FindIndex(lines, l => Regex.IsMatch(l, @"^\s*\d+ \| ") && l.Contains(" · " + title + " · "));
            // First throws when the row offers no such action, so the test fails at this point.
            var line = lines.Skip(row + 1).TakeWhile(l => !l.Contains(" | ")).First(l => l.Contains("[" + action + "]"));
            return phone.Do("tap " + line.Trim().Split(' ')[0]);
        }
    }

    public class BoothTests
    {
        [Fact]
        public void TheBoothListsTenItemsAPagePagesSearchesAndDeletes()
        {
            using var phone = new Phone();
            var state = phone.Server.State;
            // Unsold items, newest first: the first ten should form page 1 and the rest page 2.
            var listed = state.Items.Where(i => state.ListingStatus(i) != "Sold").OrderByDescending(i => i.Created).Select(i => i.Title).ToList();
            phone.OpenBooth();
            // Rows are compared sorted, so the order on screen is not checked.
            Assert.Equal(listed.Take(10).OrderBy(t => t), phone.Rows().OrderBy(t => t));
            Assert.Contains("1/2", phone.Screen);

            phone.Tap("More");
            Assert.Equal(listed.Skip(10).OrderBy(t => t), phone.Rows().OrderBy(t => t));
            Assert.Contains("2/2", phone.Screen);
            phone.Tap("Previous");
            Assert.Contains("1/2", phone.Screen);

            phone.Type("<>:", "lamp");
            Assert.Equal(new[] { "Brass banker's desk lamp with green glass shade", "Ceramic owl table lamp" }, phone.Rows().OrderBy(t => t));
            // The same search again shows the same list, not a spinner.
            phone.Type("<>:", "lamp");
            Assert.Equal(new[] { "Brass banker's desk lamp with green glass shade", "Ceramic owl table lamp" }, phone.Rows().OrderBy(t => t));

            // Deleting through the row's action must remove both the row and the server's item.
            phone.ActOn("Ceramic owl table lamp", "Delete");
            Assert.Equal(new[] { "Brass banker's desk lamp with green glass shade" }, phone.Rows());
            Assert.DoesNotContain(state.Items, i => i.Title == "Ceramic owl table lamp");
        }

        [Fact]
        public void ReserveAndPublishChangeTheListingAndPublishingWaitsForTheVacationToEnd()
        {
            using var phone = new Phone();
            var robot = phone.Server.State.Items.Single(i => i.Title == "Wind-up tin robot, red");
            phone.OpenBooth();

            // ListingStatus gives Ready for sale only for an unsold, complete item that is neither
            // ForSale nor Reserved, with no vacation.
            phone.ActOn(robot.Title, "Reserve");
            Assert.Equal("Ready for sale", phone.Server.State.ListingStatus(robot));
            Assert.Contains(robot.Title + " · $42.00 · [image status_grey] · Ready to post", phone.Screen);

            // While the seller is on vacation, Publish is refused and ForSale stays false.
            phone.Server.State.Seller.OnVacation = true;
            Assert.Contains("!! Error: Your booth is currently on vacation", phone.ActOn(robot.Title, "Publish"));
            phone.Tap("[Ok]");
            Assert.False(robot.ForSale);

            phone.Server.State.Seller.OnVacation = false;
            // Tapping the row opens the item summary, where publishing must now succeed and return
            // to the booth.
            phone.Do("tap " + phone.Number(robot.Title));
            phone.Tap("[PUBLISH FOR-SALE]");
            Assert.Equal("Active", phone.Server.State.ListingStatus(robot));
            Assert.Contains("(BoothPage)", phone.Screen);
        }

        [Fact]
        public void DuplicateAddsACopyAndATitleInUseIsRefused()
        {
            using var phone = new Phone();
            var items = phone.Server.State.Items;
            phone.OpenBooth();
            phone.Do("tap " + phone.Number("Wind-up tin robot, red"));

            phone.Tap("[DUPLICATE LISTING]");
            // The duplicate form starts with the title prefixed by "Copy of ".
            Assert.Contains("<>: Copy of Wind-up tin robot, red", phone.Screen);
            phone.Tap("[Duplicate]");
            Assert.Contains("(ItemSummaryPage)", phone.Screen);
            var copy = items.Single(i => i.Title == "Copy of Wind-up tin robot, red");
            // The copy gets one picture name, and the server holds that picture.
            Assert.Single(copy.Pictures);
            Assert.True(phone.Server.State.Pictures.ContainsKey(copy.Pictures[0]));

            phone.Tap("[DUPLICATE LISTING]");
            // A second copy with the same title must be refused, leaving only one copy.
            phone.Tap("[Duplicate]");
            Assert.Contains("!! Duplicate Title Error: You already have an item with the same title", phone.Screen);
            Assert.Single(items, i => i.Title == "Copy of Wind-up tin robot, red");
        }

        [Fact]
        public void ABoothActivatedAfterBeingOfflineListsItsItemsOnRefresh()
        {
            using var phone = new Phone();
            // With the booth inactive, opening it shows an alert, and after Ok the list says the
            // booth is offline.
            phone.Server.State.Seller.BoothActive = false;
            phone.OpenBooth();
            phone.Tap("[Ok]");
            Assert.Contains("booth being offline", phone.Screen);

            phone.Server.State.Seller.BoothActive = true;
            // Refresh after reactivation must load page 1 of 2.
            phone.Tap("[Refresh]");
            Assert.Contains("Wind-up tin robot, red", phone.Screen);
            Assert.Contains("1/2", phone.Screen);
        }

        [Fact]
        public void FailedActionsLeaveTheBoothAndTheSummaryUsableAndTheItemAsItWas()
        {
            using var phone = new Phone();
            var items = phone.Server.State.Items;
            var robot = items.Single(i => i.Title == "Wind-up tin robot, red");
            phone.OpenBooth();

            // Deleted elsewhere meanwhile: the server refuses what is done to it.
            items.Remove(robot);
            // Each refused action shows its error; after Ok neither the list nor the summary may
            // keep a spinner, and the summary still offers its buttons.
            Assert.Contains("!! Error: Unable to reserve this item", phone.ActOn(robot.Title, "Reserve"));
            phone.Tap("[Ok]");
            phone.Do("tap " + phone.Number(robot.Title));
            Assert.Contains("[RESERVE LISTING]", phone.Screen);
            Assert.Contains("!! Error: Unable to delete this listing", phone.Tap("[DELETE LISTING]"));
            Assert.DoesNotContain("[busy]", phone.Tap("[Ok]"));
            Assert.Contains("!! Error: Unable to publish this item", phone.Tap("[RESERVE LISTING]"));
            Assert.DoesNotContain("[busy]", phone.Tap("[Ok]"));
        }
    }
}
