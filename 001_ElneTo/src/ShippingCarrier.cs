using System.Collections.Generic;
using System.Linq;

namespace ElneTo
{
    /// <summary>
    /// A carrier for calculated shipping. Only the static instances exist, so carriers are
    /// compared by reference.
    /// </summary>
    public class ShippingCarrier
    {
        public static readonly ShippingCarrier USPS = new ShippingCarrier("USPS", "USPS");
        public static readonly ShippingCarrier UPS = new ShippingCarrier("UPS", "UPS");
        public static readonly ShippingCarrier Fedex = new ShippingCarrier("FedEx", "FedEx");

        public static readonly IDictionary<string, ShippingCarrier> ByDisplayName =
            new[] { USPS, UPS, Fedex }.ToDictionary(carrier => carrier.DisplayValue);

        public string APIValue { get; private set; }
        public string DisplayValue { get; private set; }

        private ShippingCarrier(string apiValue, string displayValue)
        {
            APIValue = apiValue;
            DisplayValue = displayValue;
        }

        public static string[] DisplayValues()
        {
            return ByDisplayName.Keys.ToArray();
        }

        /// <summary>
        /// A carrier never changes, so the copy is the same instance and still equals USPS etc.
        /// </summary>
        public ShippingCarrier Copy()
        {
            return this;
        }
    }
}
