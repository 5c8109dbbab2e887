using System.Collections.Generic;

namespace ElneTo
{
    /// <summary>
    /// A shipping service as the API names it (APIValue) and as the seller sees it.
    /// </summary>
    public class ShippingMethod
    {
        public class Group
        {
            public string Name { get; set; }
            public IEnumerable<ShippingMethod> ShippingMethods { get; set; }
        }

        /// <summary>
        /// Used when the seller gives a price or ticks free shipping without picking a method.
        /// </summary>
        public static readonly ShippingMethod Default = new ShippingMethod("Other", "Standard shipping");

        /// <summary>
        /// The methods offered for free and flat rate shipping, grouped by carrier.
        /// </summary>
        public static readonly IEnumerable<Group> FlatShippingMethodGroups = new List<Group>
        {
            new Group { Name = "USPS", ShippingMethods = new List<ShippingMethod> {
                new ShippingMethod("USPSFirstClass", "USPS First Class Package (2 to 5 business days)"),
                new ShippingMethod("USPSPriority", "USPS Priority Mail (1 to 3 business days)"),
                new ShippingMethod("USPSPriorityMailExpress", "USPS Priority Mail Express (1 business day)"),
                new ShippingMethod("USPSParcel", "USPS Retail Ground (2 to 8 business days)"),
                new ShippingMethod("USPSMedia", "USPS Media Mail (2 to 8 business days)"),
            } },
            new Group { Name = "UPS", ShippingMethods = new List<ShippingMethod> {
                new ShippingMethod("UPSGround", "UPS Ground (1 to 5 business days)"),
                new ShippingMethod("UPS3rdDay", "UPS 3 Day Select (3 business days)"),
                new ShippingMethod("UPS2ndDay", "UPS 2nd Day Air (2 business days)"),
                new ShippingMethod("UPSNextDay", "UPS Next Day Air (1 business day)"),
            } },
            new Group { Name = "FedEx", ShippingMethods = new List<ShippingMethod> {
                new ShippingMethod("FedExHomeDelivery", "FedEx Home Delivery (1 to 5 business days)"),
                new ShippingMethod("FedEx2Day", "FedEx 2Day (2 business days)"),
                new ShippingMethod("FedExStandardOvernight", "FedEx Standard Overnight (1 business day)"),
            } },
            new Group { Name = "Other", ShippingMethods = new List<ShippingMethod> { Default } },
        };

        public string APIValue { get; private set; }
        public string DisplayValue { get; private set; }

        /// <summary>
        /// The display name without its delivery time, e.g. "UPS Ground (1 to 5 business days)"
        /// gives "UPS Ground".
        /// </summary>
        public string ShortDisplayValue
        {
            get
            {
                int bracket = DisplayValue == null ? -1 : DisplayValue.IndexOf(" (");
                return bracket > 0 ? DisplayValue.Substring(0, bracket) : DisplayValue;
            }
        }

        public ShippingMethod(string apiValue, string displayName)
        {
            APIValue = apiValue;
            DisplayValue = displayName;
        }
    }
}
