/*
 * A sale is a transaction built from an order entry; it can be marked shipped under its order ID.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ElneTo
{
    public class Sale : Transaction
    {
        public Sale(JToken saleData, OrderStatus status)
        {
            ExtractSetData(saleData, status);
        }

        public async Task MarkShipped(string notes, string carrier, string trackingNumber)
        {
            await LandeTor.MarkShippedAsync(notes, carrier, trackingNumber, ID);
        }
    }
}
