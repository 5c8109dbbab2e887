/*
 * Checks how ItemAdapter turns a booth-items JSON reply into a page of Item objects, covering
 * totals, listing status, price, the category chain, and domestic and international shipping. Page
 * wraps the given item objects in a getBoothItemsResponse fixed at 23 entries on page 2. One
 * builds a single item over the defaults ID '1', empty pictureURL and status Active, so each test
 * writes only the fields it checks.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ElneTo.Tests
{
    public class ItemAdapterTests
    {
        /// <summary>
        /// Items are joined with commas into the items array, so Page() gives an empty array and
        /// Page(a, b) gives two entries in that order.
        /// </summary>
        static PageContainer<Item> Page(params string[] items) => ItemAdapter.FromJson(JObject.Parse(
            "{getBoothItemsResponse:{totalEntries:23,currentPage:2,items:[" + string.Join(",", items) + "]}}"));

        // One listed item with the given fields (later keys replace the defaults).
        static Item One(string fields) => Page("{itemID:'1',pictureURL:[],listingStatus:'Active'," + fields + "}").Items.Single();

        [Fact]
        public void FromJson_ReadsTotalsAndCurrentPage()
        {
            // Even with no items, NumItemsAcrossAllPages comes from totalEntries and CurrPage
            // comes from currentPage.
            var page = Page();
            Assert.Equal(23, page.NumItemsAcrossAllPages);
            Assert.Equal(2, page.CurrPage);
        }

        /// <summary>
        /// Each row pairs a listingStatus text with the Item.Status expected for it; for example,
        /// 'Ready for sale' gives ReadyToPost.
        /// </summary>
        [Theory]
        [InlineData("Active", Item.Status.ForSale)]
        [InlineData("Ready for sale", Item.Status.ReadyToPost)]
        [InlineData("Missing required fields", Item.Status.MissingFields)]
        [InlineData("Reserved", Item.Status.Reserved)]
        public void FromJson_MapsListingStatus(string listingStatus, Item.Status expected)
        {
            Assert.Equal(expected, One($"listingStatus:'{listingStatus}'").ItemStatus);
        }

        [Fact]
        public void FromJson_KeepsSoldCanceledAndUnknownItemsWithWhatWasRead()
        {
            // Sold, Canceled and unrecognized statuses such as 'Ended' are kept in input order,
            // and the sold item keeps its title and gets Status.Sold.
            var page = Page("{itemID:'s',title:'Sold lamp',listingStatus:'Sold'}", "{itemID:'a',listingStatus:'Active',pictureURL:[]}",
                "{itemID:'c',listingStatus:'Canceled'}", "{itemID:'u',listingStatus:'Ended'}");
            Assert.Equal(new[] { "s", "a", "c", "u" }, page.Items.Select(i => i.ID));
            Assert.Equal(("Sold lamp", Item.Status.Sold), (page.Items[0].Title, page.Items[0].ItemStatus));
        }

        /// <summary>
        /// Each row leaves something out of the first item: its pictureURL, a ship-to cost, or a
        /// flat service's cost and name. The item after it is complete, so seeing both IDs means
        /// neither was dropped.
        /// </summary>
        [Theory]
        [InlineData("itemID:'1',listingStatus:'Active'")]
        [InlineData("itemID:'1',listingStatus:'Active',pictureURL:[],shipToLocations:[{region:'Europe'}]")]
        [InlineData("itemID:'1',listingStatus:'Active',pictureURL:[],shippingCostSummary:{shippingType:'Flat',shippingServices:[{code:'UPSGround'}]}")]
        public void FromJson_AFieldLeftOutKeepsTheItemAndTheRestOfThePage(string fields)
        {
            var page = Page("{" + fields + "}", "{itemID:'2',listingStatus:'Active',pictureURL:['http://x/2.png']}");
            Assert.Equal(new[] { "1", "2" }, page.Items.Select(i => i.ID));
        }

        /// <summary>
        /// '12.5' is expected as '12.50' and '0' as '0.00'; only for an item missing required
        /// fields does a zero price become null.
        /// </summary>
        [Theory]
        [InlineData("Active", "'12.5'", "12.50")]
        [InlineData("Active", "'0'", "0.00")]
        [InlineData("Missing required fields", "'0'", null)]
        public void FromJson_FormatsPriceAndClearsZeroPriceOfItemsMissingFields(string status, string price, string expected)
        {
            Assert.Equal(expected, One($"listingStatus:'{status}',currentPrice:{price}").Price);
        }

        [Fact]
        public void ParseCategories_GivesRootFirstLeafLastWithIds()
        {
            // categoryIdHierarchy lists the ancestors leaf side first ('20' then '10'), while the
            // ' >> ' separated name runs root first. The result pairs them root first, with the
            // item's own categoryId '30' on the leaf C.
            var cats = ItemAdapter.ParseCategories(JObject.Parse(
                "{categoryId:'30',categoryName:'A >> B >> C',categoryIdHierarchy:['20','10']}"));
            Assert.Equal(new[] { "10 A", "20 B", "30 C" }, cats.Select(c => c.CategoryId + " " + c.CategoryBriefName));
        }

        [Fact]
        public void FromJson_FlatServices_FirstZeroCostServiceIsTheFreeOne()
        {
            // Two services cost zero ('0.00' and '0'), but only the first, UPSGround, becomes the
            // free service; USPSMedia stays among the paid ones at 0, after USPSPriority at 7.5.
            var shipping = One("shippingCostSummary:{shippingType:'Flat',shippingServices:[" +
                "{code:'UPSGround',name:'UPS Ground',shippingServiceCost:'0.00'}," +
                "{code:'USPSPriority',name:'Priority',shippingServiceCost:'7.50'}," +
                "{code:'USPSMedia',name:'Media',shippingServiceCost:'0'}]}").DomesticShipping;
            Assert.Same(ShippingPaymentType.FlatRate, shipping.PaymentType);
            Assert.Equal("UPSGround", shipping.FreeShippingService.ServiceCode);
            Assert.Equal(new[] { "USPSPriority 7.5", "USPSMedia 0" },
                shipping.PaidServices.Select(s => s.ServiceCode + " " + s.CostToAnywhere));
        }

        /// <summary>
        /// Without a shippingServices list, Free gives one default free service and no paid one,
        /// and Flat gives one default paid service and no free one.
        /// </summary>
        [Theory]
        [InlineData("Free", true, 0)]
        [InlineData("Flat", false, 1)]
        public void FromJson_FreeOrFlatWithoutServiceListGivesOneDefaultService(string type, bool free, int paid)
        {
            var shipping = One($"shippingCostSummary:{{shippingType:'{type}'}}").DomesticShipping;
            Assert.Equal(free, shipping.FreeShippingService?.Method == ShippingMethod.Default);
            Assert.Equal(paid, shipping.PaidServices.Count(s => s.Method == ShippingMethod.Default));
        }

        [Fact]
        public void FromJson_CalculatedShippingReadsCarrierWeightSizeAndPairedServices()
        {
            // The two service lists pair by position, so UPSGround gets code 03 and UPS2ndDay gets
            // 02. The weight strings become 2.0 and 5.5, and 'Large package' becomes LargePackage.
            var shipping = One("shippingCostSummary:{shippingType:'Calculated',carrier:'UPS',shippingLbs:'2'," +
                "shippingOz:'5.5',packageSize:'Large package',shippingServices:[{code:'UPSGround',name:'Ground'}," +
                "{code:'UPS2ndDay',name:'2nd Day'}],calcShippingServices:[{serviceCode:'03'},{serviceCode:'02'}]}").DomesticShipping;
            Assert.Same(ShippingPaymentType.Calculated, shipping.PaymentType);
            Assert.Same(ShippingCarrier.UPS, shipping.Carrier);
            Assert.Equal((2.0, 5.5, PackageSize.LargePackage), (shipping.Pounds, shipping.Ounces, shipping.Size));
            Assert.Equal(new[] { "UPSGround 03", "UPS2ndDay 02" },
                shipping.PaidServices.Select(s => s.Method.APIValue + " " + s.ServiceCode));
        }

        [Fact]
        public void FromJson_ShipToLocationsSkipsUnitedStatesAndTakesFirstParsableCost()
        {
            // The 'United States' entry is skipped, and lower-case 'americas' still maps to
            // NorthSouthAmerica. The cost comes from the first remaining entry whose cost parses,
            // so 'n/a' is passed over and 15 is taken before 20.
            var shipping = One("shipToLocations:[{region:'United States',shippingServiceCost:'1',shippingType:'Flat'}," +
                "{region:'Europe',shippingServiceCost:'n/a',shippingType:'Flat'}," +
                "{region:'americas',shippingServiceCost:'15',shippingType:'Flat'}," +
                "{region:'Asia',shippingServiceCost:'20',shippingType:'Flat'}]").InternationalShipping;
            Assert.Equal(new[] { ShippingDestination.Europe, ShippingDestination.NorthSouthAmerica, ShippingDestination.Asia },
                shipping.Destinations);
            Assert.Equal(15, shipping.Cost);
            Assert.Same(ShippingPaymentType.FlatRate, shipping.PaymentType);
        }
    }
}
