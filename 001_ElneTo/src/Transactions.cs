/*
 * Keeps one shared collection of the user's sales and proposed offers, each in its own page
 * container, plus counts of new ones from the last day and month. GetInstanceAsync loads both
 * lists the first time the singleton is made, and ReloadAsync refreshes them later. Each refresh
 * requests the current page of sales and then of offers, parses each response into Sale or Offer
 * objects and stores the facet counts that GetNewTransactionsText turns into a summary. Accepting
 * an offer picks it from the page loaded last, so it depends on an earlier refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ElneTo
{
    public class Transactions : BaseSingletonModel
    {
        /// <summary>
        /// Used only as the lock object around the loaded flag and the update time.
        /// </summary>
        private string hasRemainderOfDataLoadedMutex = "hasRemainderOfDataLoadedMutex";

        public PageContainer<Offer> Offers;
        public PageContainer<Sale> Sales;

        /// <summary>
        /// Stays false until the first parsed response, so the update time is first stamped by the
        /// second response.
        /// </summary>
        private bool hasRemainderOfDataLoaded = false;

        public int NumOffersInLast24Hours { get; private set; }
        public int NumSalesInLast24Hours { get; private set; }
        public int NumSalesInLast30Days { get; private set; }
        public int NumOffersInLast30Days { get; private set; }

        public static async Task<Transactions> GetInstanceAsync()
        {
            // Read before SingletonInstance is called, so the load runs only when no instance was
            // stored beforehand.
            var retrieveTransactions = !HasValueForType(typeof(Transactions));
            var transactions = (Transactions) SingletonInstance(typeof(Transactions), () => new Transactions());
            if (retrieveTransactions)
            {
                try
                {
                    await transactions.UpdateTransactionsAsync();
                }
                catch (Exception e)
                {
                    // Unlike BoothItems, any failure here invalidates the singleton before the
                    // exception is rethrown.
                    InvalidateModel(typeof(Transactions));
                    throw e;
                }
            }
            return transactions;
        }

        private Transactions()
        {
            Offers = new PageContainer<Offer>();
            Sales = new PageContainer<Sale>();
        }

        public async Task ReloadAsync()
        {
            await UpdateTransactionsAsync();
        }

        public string GetNewTransactionsText()
        {
            var newTransactionsText = "no new transactions in the last month";

            // Counts from the last day take priority; the month counts are only shown when the day
            // has none.
            if (NumSalesInLast24Hours > 0 || NumOffersInLast24Hours > 0)
                newTransactionsText = GetNewTransactionNumbersText(NumSalesInLast24Hours, NumOffersInLast24Hours)
                                      + " in the last day!";
            else if (NumSalesInLast30Days > 0 || NumOffersInLast30Days > 0)
                newTransactionsText =
                    GetNewTransactionNumbersText(NumSalesInLast30Days, NumOffersInLast30Days) + " in the last month!";

            return newTransactionsText;
        }

        public async Task AcceptOfferAsync(int index)
        {
            // An index outside the current page makes no request and raises no error.
            if (index >= 0 && index < Offers.GetItemsOnCurrentPage().Count)
            {
                JObject jsonResult = null;
                try
                {
                    jsonResult = await LandeTor.AcceptOfferAsync(Offers.GetItemsOnCurrentPage()[index].ID);
                }
                catch (Exception e)
                {
                    Common.ReportError(e);
                    throw e;
                }

                // Only an "ack" of "Success" counts as accepted; a null result or any other value
                // throws.
                if (jsonResult == null || jsonResult["ack"]?.ToString() != "Success")
                    throw new Exception("Unable to accept the offer");
            }
        }

        public async Task UpdateTransactionsAsync()
        {
            // A sales failure is held back so that offers are still loaded; it is rethrown only
            // after the offers succeed.
            Exception salesException = null;
            try
            {
                // The list is emptied before the request, so a failed load leaves it empty rather
                // than keeping old entries.
                Sales.Items = new List<Sale>();
                ParseSales(await LandeTor.GetTransactionsAsync(Sales.CurrPage, false));
            }
            catch (Exception e)
            {
                Common.ReportError(e);
                salesException = e;
            }

            try
            {
                Offers.Items = new List<Offer>();
                ParseOffers(await LandeTor.GetTransactionsAsync(Offers.CurrPage, true));
            }
            catch (Exception e)
            {
                Common.ReportError(e);
                // If both requests fail, only the offers error reaches the caller.
                throw e;
            }

            if (salesException != null)
                throw salesException;
        }
        
        private void ParseOffers(JObject jsonResponse)
        {
            var jsonOrders = jsonResponse["getOrdersResponse"];
            Offers.NumItemsAcrossAllPages = GetNumItemsAcrossAllPages(jsonResponse);
            HandleOrdersResponse(jsonResponse, true);
            SaveFacets(jsonOrders, SaveOffersFacets);
        }

        private void ParseSales(JObject jsonResponse)
        {
            var jsonOrders = jsonResponse["getOrdersResponse"];
            Sales.NumItemsAcrossAllPages = GetNumItemsAcrossAllPages(jsonResponse);
            HandleOrdersResponse(jsonResponse, false);
            SaveFacets(jsonOrders, SaveSalesFacets);
        }

        private string GetNewTransactionNumbersText(int numSales, int numOffers)
        {
            // The default text is only kept when both counts are 0, which the shown caller never
            // passes.
            var newTransactionNumbersText = " no new offers or sales";
            if (numSales > 0)
                newTransactionNumbersText = numSales + Util.GetPluralOrSingularWord(" new sale", numSales);

            // For example, 2 sales and 1 offer give the sales text, then " and ", then the offers
            // text; offers alone replace the default text.
            if (numSales > 0 && numOffers > 0)
                newTransactionNumbersText = newTransactionNumbersText + " and " + numOffers +
                                            Util.GetPluralOrSingularWord(" new offer", numOffers);
            else if (numOffers > 0)
                newTransactionNumbersText = numOffers + Util.GetPluralOrSingularWord(" new offer", numOffers);

            return newTransactionNumbersText;
        }

        private int GetNumItemsAcrossAllPages(JObject response)
        {
            return ExtractInt(response["getOrdersResponse"]["paginationResult"]["totalNumberOfEntries"]);
        }

        private void SaveSalesFacets(int numInLast24Hours, int numInLast30Days)
        {
            NumSalesInLast24Hours = numInLast24Hours;
            NumSalesInLast30Days = numInLast30Days;
        }

        private void SaveOffersFacets(int numInLast24Hours, int numInLast30Days)
        {
            NumOffersInLast24Hours = numInLast24Hours;
            NumOffersInLast30Days = numInLast30Days;
        }

        private void SaveFacets(JToken orders, Action<int, int> saveFacets)
        {
            var numInLast24Hours = 0;
            var numInLast30Days = 0;
            // With no facets in the response, the save callback is not called and the previous
            // counts stay.
            var facets = orders["facets"];
            if (facets == null)
                return;

            var lastDay = facets["last_day"];
            var lastMonth = facets["last_month"];

            if (lastDay != null)
            {
                // The offers count is preferred; the sold count is used only when that gives 0.
                // For example, offers_count 0 and sold_count 3 give 3.
                numInLast24Hours = ExtractInt(lastDay["offers_count"]);
                if (numInLast24Hours == 0)
                    numInLast24Hours = ExtractInt(lastDay["sold_count"]);
            }

            if (lastMonth != null)
            {
                numInLast30Days = ExtractInt(lastMonth["offers_count"]);
                if (numInLast30Days == 0)
                    numInLast30Days = ExtractInt(lastMonth["sold_count"]);
            }

            saveFacets(numInLast24Hours, numInLast30Days);
        }

        private void HandleOrdersResponse(JObject response, bool containsOnlyProposedOffers)
        {
            var transactions = response["getOrdersResponse"]["orderArray"];
            // The array is walked from the end, so entries are added in reverse response order.
            for (var i = transactions.Count() - 1; i >= 0; i--)
            {
                var status = Transaction.ExtractOrderStatus(transactions[i]);
                // Offers are always stored as ProposedOffer; the computed status is only used for
                // sales.
                if (containsOnlyProposedOffers)
                {
                    var offer = new Offer(transactions[i], Transaction.OrderStatus.ProposedOffer);
                    Offers.Add(offer);
                }
                else
                {
                    var sale = new Sale(transactions[i], status);
                    Sales.Add(sale);
                }
            }

            // During the first refresh the sales response only sets the flag and the offers
            // response stamps the time; the flag is never reset, so each later response stamps it.
            lock (hasRemainderOfDataLoadedMutex)
            {
                if (hasRemainderOfDataLoaded)
                    TimeLastUpdated = DateTime.Now;
                hasRemainderOfDataLoaded = true;
            }
        }

        private int GetNumItems(JObject transaction)
        {
            return transaction["order"]["itemArray"].Count();
        }

    }
}
