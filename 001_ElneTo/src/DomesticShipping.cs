/*
 * Holds a listing's domestic shipping settings: a payment type, an optional free service, an
 * ordered list of paid services, the package size, the carrier, and a weight split into pounds and
 * ounces. Paid services are filled through an index-based setter that either replaces or appends
 * an entry, and the query methods read that same list. Copy makes new service and carrier objects,
 * so changing the copy leaves the original's services untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElneTo
{
    public class DomesticShipping
    {
        public ShippingPaymentType PaymentType { get; private set; }
        public ShippingService FreeShippingService { get; private set; }
        public List<ShippingService> PaidServices { get; private set; }
        public PackageSize Size { get; set; }
        public bool ShouldBuyerPayShipping { get; set; }

        public ShippingCarrier Carrier { get; set; }
        public double Pounds { get; set; }
        public double Ounces { get; set; }

        public DomesticShipping()
        {
            PaidServices = new List<ShippingService>();
        }

        public DomesticShipping Copy()
        {
            return new DomesticShipping
            {
                PaymentType = PaymentType,
                FreeShippingService = FreeShippingService?.Copy(),
                PaidServices = PaidServices?.Select(service => service.Copy()).ToList(),
                Size = Size,
                ShouldBuyerPayShipping = ShouldBuyerPayShipping,
                Carrier = Carrier?.Copy(),
                Pounds = Pounds,
                Ounces = Ounces,
            };
        }

        public void SetShippingPaymentTypeTo(ShippingPaymentType type)
        {
            PaymentType = type;
        }

        public void SetFreeShippingService(ShippingService service)
        {
            FreeShippingService = service;
        }

        /// <summary>
        /// Scans the paid services in list order and stops at the first service whose code equals
        /// the given one exactly.
        /// </summary>
        public bool IsServicePresent(string code)
        {
            foreach(ShippingService s in PaidServices) {
                if(s.ServiceCode.Equals(code)) {
                    return true;
                }
            }
            return false;
        }
        public void SetPaidShippingService(ShippingService service, int index)
        {
            // Copy keeps a null list as null, so the list is rebuilt here before anything is
            // written to it.
            if(PaidServices == null) {
                PaidServices = new List<ShippingService>();
            }
            // An index outside 0..Count-1 appends instead of throwing: with two services, index 5
            // or -1 adds a third service at position 2.
            if (PaidServices.Count > index && index >= 0)
            {
                PaidServices[index] = service;
            }
            else
            {
                PaidServices.Add(service);
            }
        }

        public void ClearFreeShipping()
        {
            FreeShippingService = null;
        }

        public List<object> GetCalculatedServiceCodes()
        {
            List<object> codes = new List<object>();
            foreach(ShippingService service in PaidServices) {
                // Each entry is an anonymous object with a single code property, one per paid
                // service, in list order.
                codes.Add(new { code = service.ServiceCode});
            }
            return codes;
        }

        public List<ShippingService> GetFlatRateShipping()
        {
            // Returns the live list rather than a copy, and returns null instead of an empty list
            // when the type isn't flat rate or no paid services exist.
            return (PaymentType == ShippingPaymentType.FlatRate && PaidServices.Count > 0) ? PaidServices : null; 
        }

        public bool HasFreeOrPaidShipping()
        {
            // Checks PaidServices for null, so this works even on a copy whose list is null.
            return FreeShippingService != null || (PaidServices != null && PaidServices.Count > 0);
        }
    }
}
