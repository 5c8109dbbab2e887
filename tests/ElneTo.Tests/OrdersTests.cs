/*
 * Drives the device app through Phone against the stub server to check the Orders screens. The
 * first test accepts an offer, sees it move to Sales as awaiting payment, then marks another order
 * shipped, checking both the screens and the stored order. The second test runs the app under a
 * comma-decimal locale.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ElneTo.Tests
{
    public class OrdersTests
    {
        [Fact]
        public void AcceptingAnOfferMakesItASaleAndMarkingShippedStoresTheTracking()
        {
            using var phone = new Phone();
            phone.SignIn();
            phone.Do("menu");
            phone.Tap("[Orders]");
            // 'pull' on the list refreshes it from the server before the Offers tab is opened.
            phone.Do("pull " + phone.Number("(list)"));
            phone.Tap("[Offers]");
            // The offer must leave the list with no busy marker left, and the server must record
            // order 90101 as Invoiced.
            var offers = phone.Do("tap " + phone.NumberAfter("Wind-up tin robot"));
            Assert.DoesNotContain("Wind-up tin robot", offers);
            Assert.DoesNotContain("[busy]", offers);
            Assert.Equal("Invoiced", phone.Server.State.Orders.Single(o => o.Id == "90101").Status);

            phone.Tap("[Sales]");
            var sales = phone.Do("pull " + phone.Number("(list)"));
            Assert.Contains("Wind-up tin robot, red · ", sales);
            Assert.Contains("dan_finds · $35.00 (awaiting payment)", sales);

            phone.Tap("Copper jelly mold");
            phone.Tap("[MARK SHIPPED]");
            Assert.Contains("(UpdateTrackingInfo)", phone.Screen);
            phone.Do($"pick {phone.Number("{Choose a carrier}")} USPS");
            phone.Do($"type {phone.NumberAfter("Tracking number")} 9400100000000000000001");
            phone.Do($"type {phone.NumberAfter("Notes")} Left at the door");
            var summary = phone.Tap("[MARK SHIPPED]");
            Assert.Contains("[UPDATE TRACKING INFO]", summary);
            phone.Do("back");
            Assert.Contains(phone.Tap("Copper jelly mold").Split('\n'), l => l.Trim() == "Shipped");
            var order = phone.Server.State.Orders.Single(o => o.Id == "90002");
            Assert.Equal(("Shipped", "USPS", "9400100000000000000001", "Left at the door"), (order.Status, order.Carrier, order.Tracking, order.Notes));
        }

        [Fact]
        public void AnOrderSummaryShowsTheServersDotDecimalPricesOnAPhoneWithCommaDecimals()
        {
            // LC_ALL is set to a locale that writes decimals with a comma, yet the line after the
            // item title must still read $27.00.
            using var phone = new Phone(locale: "de_DE.UTF-8");
            phone.SignIn();
            phone.Do("menu");
            phone.Tap("[Orders]");
            var summary = phone.Tap("Pressed glass cake stand").Split('\n').Select(l => l.Trim()).ToList();
            Assert.Equal("$27.00", summary[summary.IndexOf("Pressed glass cake stand") + 1]);
        }
    }
}
