/*
 * Turns one order entry of a JSON orders response into a transaction with status, items, sale
 * date, buyer, address, ID and money amounts. Subclasses call ExtractSetData from their
 * constructors with a status their caller chose, and the static ExtractOrderStatus maps the
 * order's status strings to an OrderStatus for that choice. Every field is read from under the
 * entry's "order" object, and each nested item entry becomes an Item with a thumbnail Photo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ElneTo
{
    //Represents a sale or an offer.
    //An "offer" is just a transaction in the "propse offer/counter" state.
    public class Transaction: BaseModel
    {
        private DateTime dateSold;
        /// <summary>
        /// Completed orders older than this many days are treated as shipped by ExtractOrderStatus.
        /// </summary>
        private const int NumDaysSellerIsExpectedToShipWithin = 60;

        public enum OrderStatus
        {
            AwaitingPayment,
            AwaitingShipping,
            Shipped,
            ProposedOffer,
            Unknown
        }

        public OrderStatus Status { get; set; }
        public List<Item> Items { get; set; }

        public DateTime DateSold
        {
            get { return dateSold; }
            set
            {
                // The text before the first space of the value's string form is parsed back into a
                // date, so the display string drops the time of day. The full value, time
                // included, is still stored in dateSold.
                var dayOnly = DateTime.Parse(value.ToString().Split(' ')[0]);
                DateSoldDisplayStr = string.Format("{0:MM/dd/yy}", dayOnly);
                dateSold = value;
            }
        }

        public string DateSoldDisplayStr { get; private set; }
        public string Buyer { get; set; }
        public string BuyerAddress { get; set; }
        public string ID { get; set; }
        public double Subtotal { get; set; }
        public double Total { get; set; }
        public double ShippingCost { get; set; }
        /// <summary>
        /// Titles are joined with a comma and a space; for example, three items titled A, B and C
        /// give "A, B, C", and an empty list gives an empty string.
        /// </summary>
        public string AllItemTitles
        {
            get
            {
                var allTitles = "";
                foreach (var item in Items)
                {
                    allTitles += item.Title;
                    if (Items.IndexOf(item) < Items.Count - 1)
                        allTitles += ", ";
                }
                return allTitles;
            }
        }

        public string LinkToTransaction => $"https://www.belbenix.com/offers/{ID}";

        /// <summary>
        /// Status is taken from the caller as given, not from the data, so the same entry can be
        /// stored under any status.
        /// </summary>
        public virtual void ExtractSetData(JToken dataObj, OrderStatus status)
        {
            Status = status;
            Items = ExtractItems(dataObj["order"]["itemArray"]);
            DateSold = ExtractDateSold(dataObj);
            Buyer = ExtractString(dataObj["order"]["buyerUserName"]);
            var shippingAddress = dataObj["order"]["shippingAddress"];
            // A missing shipping address leaves an empty address rather than null.
            if (null == shippingAddress)
            {
                BuyerAddress = "";
            }
            else
            {
                // The address is built as lines: name, street, an optional second street line,
                // then city, state and postal code, then country.
                BuyerAddress = ExtractString(shippingAddress["name"]) + "\n";
                BuyerAddress = BuyerAddress + ExtractString(shippingAddress["street1"]) + "\n";
                var line2 = ExtractString(shippingAddress["street2"]);
                if (line2 != null && line2.Length > 0)
                    BuyerAddress = BuyerAddress + line2 + "\n";
                BuyerAddress = BuyerAddress + ExtractString(shippingAddress["cityName"]) + ", " +
                               ExtractString(shippingAddress["stateOrProvince"]) + " " +
                               ExtractString(shippingAddress["postalCode"]) + "\n";
                BuyerAddress += ExtractString(shippingAddress["country"]);
            }
            ID = ExtractString(dataObj["order"]["orderID"]);
            Subtotal = ExtractFloat(dataObj["order"]["subtotal"]);
            Total = ExtractFloat(dataObj["order"]["total"]);
            // A shipping amount missing anywhere along this path gives a shipping cost of 0.
            var shippingAmount = ExtractJToken(dataObj, "order", "shippingDetails", "amount");
            if (null == shippingAmount)
            {
                ShippingCost = 0;
            }
            else
            {
                ShippingCost = ExtractFloat(shippingAmount);
            }
        }

        /// <summary>
        /// The checks run in order and the first match wins, so a status containing "Shipped" is
        /// Shipped even if it also contains another keyword.
        /// </summary>
        public static OrderStatus ExtractOrderStatus(JToken dataObj)
        {
            var orderStatus = ExtractString(dataObj["order"]?["orderStatus"]);
            if (orderStatus.Contains("Shipped"))
            {
                return OrderStatus.Shipped;
            }
            if (orderStatus.Contains("Completed"))
            {
                //dateshipped is never set, because belbenix doesn't record it as we do,
                //so, instead, arbitrarily say that an item is shipped if some time has passed since the sale
                var dateSold = ExtractDateSold(dataObj);
                // For example, a Completed order created 61 days before today counts as Shipped,
                // whatever its payment status.
                if (dateSold + TimeSpan.FromDays(NumDaysSellerIsExpectedToShipWithin) < DateTime.Today)
                    return OrderStatus.Shipped;

                // A recent Completed order still awaits payment while its checkout status contains
                // "Invoiced"; otherwise it awaits shipping.
                var paymentStatus = ExtractString(dataObj["order"]?["checkoutStatus"]?["status"]);
                if (paymentStatus.Contains("Invoiced"))
                    return OrderStatus.AwaitingPayment;

                return OrderStatus.AwaitingShipping;
            }
            if (orderStatus.Contains("Invoiced")) 
                return OrderStatus.AwaitingPayment;
            if (orderStatus.Contains("Proposed")) 
                return OrderStatus.ProposedOffer;

            return OrderStatus.Unknown;
        }

        static DateTime ExtractDateSold(JToken dataObj)
        {
            return ExtractDateTime(dataObj["order"]["createdTime"]);
        }

        private List<Item> ExtractItems(JToken itemArray)
        {
            var items = new List<Item>();
            // Each entry keeps its position from the array, so Items follows the response order.
            for (var i=0; i < itemArray.Count(); ++i)
                items.Add(ExtractItem(itemArray[i], i));
            return items;
        }

        private Item ExtractItem(JToken itemEntry, int itemIndex)
        {
            return new Item
            {
                ID = ExtractString(itemEntry["item"]["itemID"]),
                Title = ExtractString(itemEntry["item"]["title"]),
                Price = ExtractString(itemEntry["item"]["price"]),
                ThumbnailPhoto = new Photo(ExtractString(itemEntry["item"]["thumbnailURL"]), false),
            };
        }
    }
}
