/*
 * Holds international shipping settings: a payment type limited to see-description or flat rate,
 * one service, an optional cost, and a list of destinations kept without duplicates.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElneTo
{
    public class InternationalShipping
    {
        public ShippingPaymentType PaymentType { get; private set; }
        public ShippingService Service { get; set; }
        public List<ShippingDestination> Destinations { get; private set; }
        public double? Cost { get; set; }

        public InternationalShipping()
        {
            Destinations = new List<ShippingDestination>();
        }

        public InternationalShipping Copy()
        {
            return new InternationalShipping
            {
                PaymentType = PaymentType,
                Service = Service?.Copy(),
                Cost = Cost,

                Destinations = Destinations?.ToList()
            };
        }

        public void AddDestination(ShippingDestination dest)
        {
            // Contains relies on ShippingDestination's equality, so adding a destination that is
            // already present does nothing.
            if (Destinations.Contains(dest)) return;
            Destinations.Add(dest);
        }

        public void SetPaymentType(ShippingPaymentType type)
        {
            // Any other type throws, naming the type's DisplayValue, and PaymentType keeps its
            // previous value.
            if (type == ShippingPaymentType.SeeDescription || type == ShippingPaymentType.FlatRate) PaymentType = type;
            else throw new System.Exception("International shipping payment type can't be " + type.DisplayValue);
        }

        public void ClearDestinations()
        {
            Destinations.Clear();
        }
    }
}
