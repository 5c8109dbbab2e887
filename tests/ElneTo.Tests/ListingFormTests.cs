/*
 * Tests of the item listing form. ListingFormTests drives the device app through Phone against the
 * stub server: it lists a new item across the four form pages, checks both what the server stored
 * and what the booth shows, then edits a seeded item. ListingFormRulesTests calls Category and
 * AvailableTrait directly and answers their requests with canned JSON through ServerReply's static
 * Reply. That class runs in the 'server reply' collection, which has parallel runs turned off.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace ElneTo.Tests
{
    public class ListingFormTests
    {
        [Fact]
        public void ListingANewItem_SendsPhotoCategoryTraitAndFlatShipping_AndTheBoothShowsWhatTheServerStored()
        {
            // Phone starts its own stub server and device process; disposing it at the end of the
            // test quits the app and stops that server.
            using var phone = new Phone();
            // The photo goes into a fresh temporary directory so its path is unique to this run,
            // and its bytes come from the stub server's Png helper.
            var png = Path.Combine(Directory.CreateTempSubdirectory("elneto-photo-").FullName, "box.png");
            File.WriteAllBytes(png, ElneTo.Stubs.Server.State.Png("walnut box"));
            phone.SignIn();
            phone.Do("menu");
            phone.Tap("[Booth]");
            phone.Tap("[Add Item]");

            // Page 1: title and a photo from the gallery, which becomes the main one.
            phone.Type("<ex. Carhartt", "Walnut jewelry box");
            phone.Tap("[ADD PHOTOS]");
            phone.Tap("[gallery_1]");
            // 'files' hands the path to the gallery picker that the tap just opened. The first
            // photo added is marked MAIN and counted against the limit of 15.
            Assert.Contains("MAIN", phone.Do("files " + png));
            Assert.Contains("Item Photos (1/15)", phone.Screen);
            Assert.Contains("(ItemFormSecondPage)", phone.Tap("[NEXT]"));

            // Page 2: the category down to a leaf of the server's tree, and a quantity.
            Assert.Contains("(ChooseCategoryPage)", phone.Tap("[\\uF054]"));
            phone.Tap("| Home & Garden");
            phone.Tap("| Lighting");
            // Tapping a leaf closes the chooser, and the category field then shows the leaf, which
            // is what the returned screen is checked for.
            Assert.Contains("[Table Lamps", phone.Tap("| Table Lamps"));
            // NumberAfter takes the first numbered element below the Quantity label, so the value
            // goes into that field.
            phone.Do($"type {phone.NumberAfter("Quantity")} 2");
            Assert.Contains("(ItemFormThirdPage)", phone.Tap("[NEXT]"));

            // Page 3: a trait of the category, chosen from its values.
            phone.Tap("[Material None selected]");
            Assert.Contains("[Material Wood", phone.Tap("| Wood"));
            Assert.Contains("(ItemFormFourthPage)", phone.Tap("[NEXT]"));

            // Page 4: the price and one flat rate service.
            phone.Do($"type {phone.NumberAfter("Listing Price")} 45.50");
            phone.Tap("[None selected");
            phone.Tap("| Flat rate");
            phone.Tap("Offer flat rate shipping");
            // After the option itself is tapped, the element under its line is tapped to reach the
            // service list, from which Priority Mail is chosen.
            phone.Do($"tap {phone.NumberAfter("Offer flat rate shipping")}");
            phone.Tap("[USPS Priority Mail (1 to 3");
            phone.Do($"type {phone.NumberAfter("Cost to buyer")} 6.50");
            Assert.Contains("[Flat rate: USPS Priority Mail, $6.50", phone.Tap("[DONE]"));
            var booth = phone.Tap("[LIST ITEM]");

            // The server's state is read directly, so these checks see what was stored rather than
            // what the app shows. Category 111 is the Table Lamps leaf picked earlier.
            var state = phone.Server.State;
            var item = state.Items.Single(i => i.Title == "Walnut jewelry box");
            Assert.Equal((45.50m, 2, 111L, "Active"), (item.Price, item.Quantity, item.CategoryId, state.ListingStatus(item)));
            // The stored picture bytes must equal the file on disk byte for byte.
            Assert.Equal(File.ReadAllBytes(png), state.Pictures[item.Pictures.Single()].Data);
            Assert.Contains(item.Specifics, s => s.Name == "Material" && s.Value.SequenceEqual(new[] { "Wood" }));
            Assert.Equal("Flat", item.Shipping.Type);
            Assert.Equal(("USPSPriority", 6.5), (item.Shipping.Services.Single().Code, item.Shipping.Services.Single().Cost));

            // The booth shows the picture downloaded from the server's URL, and the stored details.
            var url = phone.Server.BaseUrl.TrimEnd('/') + "/pictures/" + item.Pictures.Single();
            var cached = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(url))).ToLowerInvariant() + ".png";
            Assert.Contains($"[image {cached}] · Walnut jewelry box · $45.50 · [image status_green_sm] · For Sale", booth);
            var summary = phone.Tap("Walnut jewelry box");
            Assert.Contains("Home & Garden > Lighting > Table Lamps", summary);
            Assert.Contains("Flat rate: USPS Priority Mail, $6.50", summary);
        }
        [Fact]
        public void EditingAnItem_EmptiesTheDescriptionDropsAnUnpricedOptionAndTheCountriesAndKeepsAUserTrait()
        {
            using var phone = new Phone();
            // The seeded tumblers item is changed before the booth opens: a picture name for the
            // download to fail on, one European flat ship-to entry, and a seller trait with two
            // values.
            var tumblers = phone.Server.State.Items.Single(i => i.Title == "Set of six amber depression glass tumblers");
            tumblers.Pictures = new() { "gone.png" };
            tumblers.Intl.Add(new ElneTo.Stubs.Server.State.Intl { Region = "Europe", Type = "Flat", Cost = 30 });
            tumblers.Specifics.Add(new ElneTo.Stubs.Server.State.Specific { Name = "Style", Value = new() { "Art deco", "Retro" } });
            phone.OpenBooth();
            phone.Do("tap " + phone.Number(tumblers.Title));
            phone.Tap("[EDIT]");

            // A photo that can't be downloaded does not hold the page.
            Assert.Contains("(ItemFormSecondPage)", phone.Tap("[NEXT]"));
            // 'type' with no value clears the Display HTML field, which later leaves the stored
            // description empty.
            phone.Do($"type {phone.NumberAfter("Display HTML")}");
            phone.Tap("[NEXT]");
            // A trait of the seller's own with two values offers both, ticked.
            var trait = phone.Tap("[Style Art deco, Retro");
            Assert.Contains("(on) Art deco", trait);
            Assert.Contains("(on) Retro", trait);
            phone.Tap("[DONE]");
            phone.Tap("[NEXT]");

            // The single European region is replaced with no shipping outside the US, so the
            // stored international list ends up empty.
            phone.Tap("[Ship to 1 regions");
            Assert.Contains("[No shipping outside the US", phone.Tap("| Don't ship outside the US"));
            phone.Tap("[Flat rate: UPS Ground");
            phone.Tap("| Flat rate");
            // Zero goes into the first cost field below 'Cost to buyer'. After Continue, UPS
            // Ground still shows $12.00 and USPS Retail Ground is no longer offered.
            phone.Do($"type {phone.NumberAfter("Cost to buyer")} 0");
            phone.Tap("[DONE]");
            var form = phone.Tap("[Continue]");
            Assert.Contains("[Flat rate: UPS Ground, $12.00", form);
            Assert.DoesNotContain("USPS Retail Ground", form);
            phone.Tap("[UPDATE ITEM]");

            // These checks read the tumblers object fetched at the start, which the update is
            // expected to change in place.
            Assert.Equal("", tumblers.Description);
            Assert.Empty(tumblers.Intl);
            Assert.Equal(("UPSGround", 12.0), (tumblers.Shipping.Services.Single().Code, tumblers.Shipping.Services.Single().Cost));
            Assert.Contains(tumblers.Specifics, s => s.Name == "Style" && s.Value.SequenceEqual(new[] { "Art deco", "Retro" }));
        }
    }

    [Collection("server reply")]
    public class ListingFormRulesTests
    {
        [Fact]
        public async Task Categories_ReadsTheChildrenAndAnEmptyListForALeaf()
        {
            // The reply depends on the request body. A request for categoryParent 11 gets one
            // child, and any other request gets an empty list, so asking for the leaf 111 returns
            // nothing.
            ServerReply.Set(request => request.Contains("\"categoryParent\":11}")
                ? "{ack:'Success',getCategoriesResponse:{categories:[{categoryId:111,categoryName:'Home > Lighting > Lamps',categoryBriefName:'Lamps'}]}}"
                : "{ack:'Success',getCategoriesResponse:{categories:[]}}");
            var children = await Category.GetCategoriesForParentAsync(11);
            Assert.Equal(new[] { "111|Home > Lighting > Lamps|Lamps" },
                children.Select(c => $"{c.CategoryId}|{c.CategoryName}|{c.CategoryBriefName}"));
            Assert.Empty(await Category.GetCategoriesForParentAsync(111));
        }

        [Fact]
        public async Task Traits_ReadsTheLeafsTraitsDroppingDashValuesAndPuttingGoogleTraitsFirst()
        {
            ServerReply.Set(request => "{ack:'Success',getCategoryTraitsResponse:{traitArray:[" +
                "{label:'Material',htmlInputType:'dropdown',traitValues:[{name:'Brass'},{name:'Wood &amp; glass'}]}," +
                "{label:'Condition',htmlInputType:'dropdown',traitValues:[{name:'-'},{name:'Used'}]}," +
                "{label:'Pieces',htmlInputType:'textfield'}]}}");
            // Traits are fetched for the category added to the item's specifics, and any message
            // passed to the callback fails the test.
            var item = new Item();
            item.Specifics.AddCategory(new Category { CategoryId = 111 });
            await AvailableTrait.RequestAndSetTraitsAsync(item, message => Assert.Fail(message));
            // The '-' value under Condition is dropped, leaving Used, and '&amp;' is decoded to
            // '&'. The textfield trait has no options, and Condition comes first even though the
            // reply lists it second.
            Assert.Equal(new[] { "Condition|dropdown|Used", "Material|dropdown|Brass,Wood & glass", "Pieces|textfield|" },
                item.Specifics.AvailableTraits.Select(t => $"{t.Name}|{t.HtmlControl}|{string.Join(",", t.Options)}"));
        }
    }
}
