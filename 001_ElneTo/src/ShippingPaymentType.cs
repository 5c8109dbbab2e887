namespace ElneTo
{
    /// <summary>
    /// How the buyer pays for shipping. Only the three static instances exist, so values are
    /// compared by reference and a null one means not chosen yet.
    /// </summary>
    public class ShippingPaymentType
    {
        public static readonly ShippingPaymentType FlatRate = new ShippingPaymentType("Flat", "Flat rate");
        public static readonly ShippingPaymentType Calculated = new ShippingPaymentType("Calculated", "Calculated");
        public static readonly ShippingPaymentType SeeDescription = new ShippingPaymentType("NotSpecified", "See description");

        public string APIValue { get; private set; }
        public string DisplayValue { get; private set; }

        private ShippingPaymentType(string apiValue, string displayValue)
        {
            APIValue = apiValue;
            DisplayValue = displayValue;
        }
    }
}
