/*
 * Checks the shipping and item-specifics code. ItemShippingDetailsTests builds an Item's domestic
 * and international shipping in memory and compares GetAPIShippingDetails, serialized to compact
 * JSON, with the expected request body. ItemSpecificsTests checks how applied traits are replaced
 * and ordered. ShippingServiceTests, in the 'server reply' collection, answers the estimate
 * request with canned JSON and reads back the services built from it.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ElneTo.Tests
{
    public class ItemShippingDetailsTests
    {
        /// <summary>
        /// A non-default method shared by several tests; its API value USPSPriority appears as
        /// ShippingService in the expected JSON.
        /// </summary>
        static readonly ShippingMethod Priority = new ShippingMethod("USPSPriority", "USPS Priority Mail");
        /// <summary>
        /// Ending for each expected object when no international shipping is set: type 'No' with an
        /// empty detail list.
        /// </summary>
        const string NoInternational = ",InternationalShippingType:'No',InternationalShippingDetails:[]}";

        /// <summary>
        /// Both sides are re-serialized without formatting, so whitespace and quoting style don't
        /// matter. Property order and value types still do, so 7.5 and '0' must match as a number
        /// and a string.
        /// </summary>
        static void AssertSent(string expected, Item item) => Assert.Equal(
            JToken.Parse(expected).ToString(Formatting.None), JToken.FromObject(item.GetAPIShippingDetails()).ToString(Formatting.None));

        /// <summary>
        /// An item whose only domestic service is the default free one.
        /// </summary>
        static Item WithFree()
        {
            var item = new Item();
            item.DomesticShipping.SetFreeShippingService(new ShippingService(ShippingMethod.Default));
            return item;
        }

        [Fact]
        public void NoServices_SendsEmptyDomesticShipping()
        {
            // An empty item sends an empty service list and an empty FreeShipping object.
            AssertSent("{ShippingService:[],FreeShipping:{}" + NoInternational, new Item());
        }

        [Fact]
        public void FreeOnly_SendsOneFreeService()
        {
            // The free service is sent with the cost as the string '0', ShipToInt true and service
            // 'Other', and the FreeShipping key is absent.
            AssertSent("{ShippingService:[{ShippingType:'free',ShipToInt:true,ShippingCost:'0',ShippingService:'Other'}]"
                + NoInternational, WithFree());
        }

        [Fact]
        public void Flat_SendsPaidServicesThenTheFreeOne()
        {
            var item = WithFree();
            item.DomesticShipping.SetShippingPaymentTypeTo(ShippingPaymentType.FlatRate);
            // The paid flat service at index 0 comes before the free one in the list, and its cost
            // stays a number.
            item.DomesticShipping.SetPaidShippingService(new ShippingService(Priority) { CostToAnywhere = 7.5 }, 0);
            AssertSent("{ShippingService:[{ShippingType:'Flat',ShipToInt:false,ShippingCost:7.5,ShippingService:'USPSPriority'}," +
                "{ShippingType:'free',ShipToInt:true,ShippingCost:'0',ShippingService:'Other'}]" + NoInternational, item);
        }

        [Fact]
        public void Calculated_SendsCarrierServicesAndPackageAndIgnoresFree()
        {
            var item = WithFree();
            var shipping = item.DomesticShipping;
            shipping.SetShippingPaymentTypeTo(ShippingPaymentType.Calculated);
            (shipping.Carrier, shipping.Pounds, shipping.Ounces) = (ShippingCarrier.USPS, 2, 3);
            (shipping.Size, shipping.ShouldBuyerPayShipping) = (PackageSize.NormalEnvelope, true);
            // With calculated shipping, the free service set by WithFree isn't sent. FreeShipping
            // instead carries the package: 2 lb and 3 oz as doubles, the carrier, NormalEnvelope
            // as 'Normal package', RateOption from ShouldBuyerPayShipping, and code P1 under
            // RateOptionServices.
            shipping.SetPaidShippingService(new ShippingService(Priority) { ServiceCode = "P1" }, 0);
            AssertSent("{ShippingService:[{ShippingType:'Calculated',ShipToInt:false,CalculatedShippingCarrier:'USPS'," +
                "CalculatedShippingRateServiceType:'USPSPriority'}],FreeShipping:{WeightMajor:2.0,WeightMinor:3.0," +
                "CalculatedShippingCarrier:'USPS',ShippingPackage:'Normal package',RateOption:true," +
                "RateOptionServices:[{code:'P1'}]}" + NoInternational, item);
        }

        /// <summary>
        /// Flat rate sends the cost of 12 with each destination, while SeeDescription sends the
        /// destinations without a cost. Destinations go out in the order added, with UnitedKingdom
        /// sent as 'united kingdom'.
        /// </summary>
        [Theory]
        [InlineData(true, "{ShippingType:'Fixed',InternationalShippingService:'Europe',InternationalShippingCost:12.0}," +
            "{ShippingType:'Fixed',InternationalShippingService:'united kingdom',InternationalShippingCost:12.0}")]
        [InlineData(false, "{ShippingType:'Fixed',InternationalShippingService:'Europe'}," +
            "{ShippingType:'Fixed',InternationalShippingService:'united kingdom'}")]
        public void International_SendsEachDestinationAndTheCostOnlyForFlatRate(bool flat, string destinations)
        {
            var item = WithFree();
            var international = item.InternationalShipping;
            international.SetPaymentType(flat ? ShippingPaymentType.FlatRate : ShippingPaymentType.SeeDescription);
            international.Cost = 12;
            international.AddDestination(ShippingDestination.Europe);
            international.AddDestination(ShippingDestination.UnitedKingdom);
            AssertSent("{ShippingService:[{ShippingType:'free',ShipToInt:true,ShippingCost:'0',ShippingService:'Other'}]," +
                "InternationalShippingType:'Yes',InternationalShippingDetails:[" + destinations + "]}", item);
        }
    }

    public class ItemSpecificsTests
    {
        [Fact]
        public void UpdateAppliedTrait_ReplacesByNamePutsGoogleTraitFirstAndSendsOnePairPerValue()
        {
            var specifics = new ItemSpecifics();
            // Re-applying Color replaces its single value and leaves it after Size, and 'brand'
            // moves to the front though added third. Each value becomes its own [name, value]
            // pair, so Color yields two.
            specifics.UpdateAppliedTrait("Color", new[] { "Red" });
            specifics.UpdateAppliedTrait("Size", new[] { "M" });
            specifics.UpdateAppliedTrait("brand", new[] { "Acme" });
            specifics.UpdateAppliedTrait("Color", new[] { "Red", "Blue" });
            Assert.Equal("[[\"brand\",\"Acme\"],[\"Size\",\"M\"],[\"Color\",\"Red\"],[\"Color\",\"Blue\"]]",
                JsonConvert.SerializeObject(specifics.GetAllAppliedTraitsForAPI()));
        }
    }

    [Collection("server reply")]
    public class ShippingServiceTests
    {
        static Task<System.Collections.Generic.List<ShippingService>> Estimate(string reply)
        {
            // The given text is wrapped in getEstimatedShippingRatesResponse, and every request in
            // the test gets that same answer.
            ServerReply.Set(request => "{getEstimatedShippingRatesResponse:" + reply + "}");
            return ShippingService.GetCalculatedShippingServicesAsync(new DomesticShipping { Carrier = ShippingCarrier.USPS }, "30");
        }

        /// <summary>
        /// One string holds every field read: API value, display value, service code and the three
        /// regional costs.
        /// </summary>
        static string Read(ShippingService s) => $"{s.Method.APIValue}|{s.Method.DisplayValue}|{s.ServiceCode}|" +
            $"{s.CostToWestCoast} {s.CostToMidwest} {s.CostToEastCoast}";

        [Fact]
        public async Task ReadsAnArrayOfServicesWithRegionalPrices()
        {
            // In array form, service_name fills both the API value and the display value, and the
            // three regional keys fill the costs.
            var services = await Estimate("[{service_name:'Priority',service_code:'P1',west_coast:7.1,midwest:6.2,east_coast:8.3}]");
            Assert.Equal(new[] { "Priority|Priority|P1|7.1 6.2 8.3" }, services.Select(Read));
        }

        [Fact]
        public async Task AnArrayEntryWithoutAPriceIsLeftOutAndTheOthersReturned()
        {
            // The first entry has no midwest price, so only Ground comes back; its whole-number
            // prices print without decimals.
            var services = await Estimate("[{service_name:'Priority',service_code:'P1',west_coast:7.1,east_coast:8.3}," +
                "{service_name:'Ground',service_code:'G1',west_coast:5,midwest:4,east_coast:6}]");
            Assert.Equal(new[] { "Ground|Ground|G1|5 4 6" }, services.Select(Read));
        }

        [Fact]
        public async Task ReadsAServiceArrayMergingDestinationsPerService()
        {
            // Entries with the same shippingService merge, so A gets west 5 and east 7.25, with
            // its display name and code from its first entry. B has neither, so it uses 'B' for
            // both. Any region without a price stays 0, and prices may be strings or numbers.
            var services = await Estimate("{serviceArray:[" +
                "{shippingService:'A',shippingServiceDisplayName:'Service A',shippingServiceCode:'a1',destination:'west_coast',price:'5'}," +
                "{shippingService:'B',destination:'midwest',price:3}," +
                "{shippingService:'A',destination:'east_coast',price:'7.25'}]}");
            Assert.Equal(new[] { "A|Service A|a1|5 0 7.25", "B|B|B|0 3 0" }, services.Select(Read));
        }
    }
}
