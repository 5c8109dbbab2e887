/*
 * An offer is a transaction in the proposed state that also carries the amount paid. Its
 * explanation text shows that amount and the percent off the order subtotal.
 */
using System;
using Newtonsoft.Json.Linq;

namespace ElneTo
{
    public class Offer : Transaction
    {
        public double OfferAmount { set; get; }

        public string OfferExplanation => Items.Count == 1
            ? $"{OfferAmount:C} - {PercentOff}% off {Items.Count} item" : $"{OfferAmount:C} - {PercentOff}% off {Items.Count} items";

        /// <summary>
        /// The amount is compared with Subtotal and rounded to a whole percent; for example, 75
        /// against 100 gives 25.
        /// </summary>
        public double PercentOff => Math.Round(100 - (OfferAmount/Subtotal)*100);

        public Offer(JToken offerData, OrderStatus status)
        {
            ExtractSetData(offerData, status);
            SetOfferAmount(offerData);
        }

        public void SetOfferAmount(JToken offerData)
        {
            OfferAmount = ExtractFloat(offerData["order"]["amountPaid"]);
        }
    }
}
