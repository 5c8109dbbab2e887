/*
 * These tests check how orders are classified and how new-transaction counts are summarised. Order
 * status is checked from small JSON orders built per case. The summary text is checked against
 * canned server replies.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ElneTo.Tests
{
    public class TransactionTests
    {
        /// <summary>
        /// Completed orders split on age and checkout: 60 days with Complete expects
        /// AwaitingShipping, 61 expects Shipped.
        /// </summary>
        [Theory]
        [InlineData("Shipped", 0, "", Transaction.OrderStatus.Shipped)]
        [InlineData("Completed", 61, "Complete", Transaction.OrderStatus.Shipped)]
        [InlineData("Completed", 1, "Invoiced", Transaction.OrderStatus.AwaitingPayment)]
        [InlineData("Completed", 60, "Complete", Transaction.OrderStatus.AwaitingShipping)]
        [InlineData("Invoiced", 1, "", Transaction.OrderStatus.AwaitingPayment)]
        [InlineData("Proposed", 1, "", Transaction.OrderStatus.ProposedOffer)]
        [InlineData("Active", 1, "", Transaction.OrderStatus.Unknown)]
        public void ExtractOrderStatus_FollowsStatusAgeAndCheckout(string orderStatus, int daysAgo, string checkout, Transaction.OrderStatus expected)
        {
            // The invariant culture keeps the date text the same on any machine.
            var created = DateTime.Today.AddDays(-daysAgo).ToString("M/d/yyyy", CultureInfo.InvariantCulture);
            // Newtonsoft's lenient parser accepts these unquoted keys and single-quoted strings.
            var order = JObject.Parse($"{{order:{{orderStatus:'{orderStatus}',createdTime:'{created}',checkoutStatus:{{status:'{checkout}'}}}}}}");
            Assert.Equal(expected, Transaction.ExtractOrderStatus(order));
        }
    }

    /// <summary>
    /// xUnit runs classes sharing this collection one at a time, so the shared replies don't
    /// overlap.
    /// </summary>
    [Collection("server reply")]
    public class TransactionsTests
    {
        /// <summary>
        /// Orders("sold_count", 1, 5) yields an empty order list with last_day sold_count 1 and
        /// last_month sold_count 5.
        /// </summary>
        static string Orders(string countName, int lastDay, int lastMonth) =>
            "{getOrdersResponse:{paginationResult:{totalNumberOfEntries:0},orderArray:[],facets:{" +
            $"last_day:{{{countName}:{lastDay}}},last_month:{{{countName}:{lastMonth}}}}}}}}}";

        /// <summary>
        /// Any last-day count wins: row one reports 2 offers and ignores month counts.
        /// </summary>
        [Theory]
        [InlineData(0, 2, 5, 9, "2 new offers in the last day!")]
        [InlineData(1, 0, 5, 9, "1 new sale in the last day!")]
        [InlineData(0, 0, 3, 1, "3 new sales and 1 new offer in the last month!")]
        [InlineData(0, 0, 0, 0, "no new transactions in the last month")]
        public async Task GetNewTransactionsText_LastDayBeatsLastMonth(int sales24, int offers24, int sales30, int offers30, string expected)
        {
            // Requests naming "Proposed" get offer counts; all others get sale counts.
            ServerReply.Set(request => request.Contains("\"Proposed\"")
                ? Orders("offers_count", offers24, offers30) : Orders("sold_count", sales24, sales30));
            BaseSingletonModel.InvalidateModel(typeof(Transactions));
            var transactions = await Transactions.GetInstanceAsync();
            Assert.Equal(expected, transactions.GetNewTransactionsText());
        }
    }
}
