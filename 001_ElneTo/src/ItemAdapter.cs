/*
 * Turns a booth-items response into a PageContainer of Item objects, one per entry in its items
 * array, together with the total entry count and the current page. FromJson reads each entry's
 * plain fields, then passes categories, traits, domestic shipping and international shipping to
 * private helpers. These helpers write into the item's own Specifics and shipping objects.
 * Canceled, sold and unknown-status items stop after their status and price, so they get no
 * thumbnail, shipping or photos. Missing sections are skipped, and numbers the helpers cannot
 * parse become zero.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElneTo
{
    /// <summary>
    /// Holds no state: every member is static.
    /// </summary>
    public class ItemAdapter
    {
        public static PageContainer<Item> FromJson(JToken payload)
        {
            PageContainer<Item> items = new PageContainer<Item>();

            // A missing response or field falls back to 0 total entries and page 1, so a null
            // payload gives an empty first page.
            items.NumItemsAcrossAllPages = (int)(payload?["getBoothItemsResponse"]?["totalEntries"] ?? 0);
            items.CurrPage = (int)(payload?["getBoothItemsResponse"]?["currentPage"] ?? 1);

            JToken itemsArray = payload?["getBoothItemsResponse"]?["items"];
            // Without an items array, the container is returned with only the counts set.
            if (itemsArray == null)
                return items;

            for (int i = 0; i < itemsArray.Children<JObject>().Count(); i++)
            {
                JToken rawItem = itemsArray[i];

                Item item = new Item()
                {
                    ID = BaseModel.ExtractString(rawItem["itemID"]),
                    Description = BaseModel.ExtractString(rawItem["description"]),
                    Title = BaseModel.ExtractString(rawItem["title"]),
                    Quantity = BaseModel.ExtractInt(rawItem["quantity"]),
                    DateUpdated = BaseModel.ExtractDateTime(rawItem["lastChangeTime"]),
                    Sku = BaseModel.ExtractString(rawItem["sku"])
                };

                // Get the item's Category
                if (rawItem["primaryCategory"] != null)
                {
                    List<Category> categories = ParseCategories(rawItem["primaryCategory"]);
                    item.Specifics.AddCategories(categories);
                }

                // Set the item's item specifics (traits)
                if (rawItem["itemSpecifics"] != null)
                    ParseTraits(rawItem["itemSpecifics"], item);

                item.SetItemStatus(BaseModel.ExtractString(rawItem["listingStatus"]));
                item.Price = BaseModel.ExtractCurrency(rawItem["currentPrice"]);
                // An item with missing fields whose price comes back as 0.00 gets no price at all
                // instead of a zero price.
                if (item.ItemStatus == Item.Status.MissingFields && item.Price == "0.00")
                    item.Price = null;

                // If the item was cancelled or sold, render what we know and stop attempting 
                // to parse. We don't have imagery for these anyways.
                if (item.ItemStatus == Item.Status.Canceled
                    || item.ItemStatus == Item.Status.Sold
                    || item.ItemStatus == Item.Status.Unknown)
                {
                    items.Add(item);
                    continue;
                }

                // Get the thumbnail url
                string thumbnailUrl = BaseModel.ExtractString(rawItem["galleryURL"]);
                if (!string.IsNullOrEmpty(thumbnailUrl))
                    item.ThumbnailPhoto = new Photo(thumbnailUrl, false);

                // Domestic shipping
                JToken shippingType = rawItem["shippingCostSummary"]?["shippingType"];
                // Calculated shipping is checked first. Otherwise only a type containing Free or
                // Flat is parsed, and any other type, or a missing one, leaves DomesticShipping
                // untouched.
                if (shippingType != null && shippingType.ToString().Contains("Calculated"))
                    SetCalculatedShipping(rawItem["shippingCostSummary"], item.DomesticShipping);
                else if (shippingType != null)
                {
                    if (shippingType.ToString().Contains("Free") || shippingType.ToString().Contains("Flat"))
                        SetFlatShipping(rawItem["shippingCostSummary"], item.DomesticShipping);
                }

                // International Shipping
                JToken shipToLocations = rawItem["shipToLocations"];
                if (shipToLocations != null)
                    SetInternationalShipping(shipToLocations, item.InternationalShipping);

                // Add item to the pagecontainer list of items
                items.Add(item);

                // Photos are set after the item is added; a missing pictureURL gives no photos.
                for (int j = 0; j < (rawItem["pictureURL"]?.Count() ?? 0); j++)
                {
                    // j is the picture's position in the array, so the first URL is set as photo
                    // 0, the second as photo 1, and so on.
                    string pic = BaseModel.ExtractString(rawItem["pictureURL"][j]);
                    item.SetPhoto(pic, j, false);
                }
            }

            return items;
        }

        /// <summary>
        /// Traits that AppliedTraitAdapter returns as null are skipped. Every other trait is
        /// written into the item's specifics by its name.
        /// </summary>
        private static void ParseTraits(JToken traits, Item item) 
        {
            foreach (JToken trait in traits) 
            {
                AppliedTrait appliedTrait = AppliedTraitAdapter.FromJson(trait);
                if (appliedTrait != null)
                    item.Specifics.UpdateAppliedTrait(appliedTrait.Name, appliedTrait.Value); 
            }
        }

        /// <summary>
        /// Splits a path such as "Books &gt;&gt; Fiction &gt;&gt; Mystery" into one Category per
        /// level, returned root first. A name equal to the last one takes categoryId and is
        /// appended. Other levels are visited from the end backward, take the categoryIdHierarchy
        /// entries in order and are inserted at the front. For that path with hierarchy [10, 20],
        /// the result is Books with 20, Fiction with 10, and Mystery with categoryId. A missing
        /// categoryName gives an empty list.
        /// </summary>
        public static List<Category> ParseCategories(JToken payload) 
        {
            // A missing or non-numeric categoryId leaves categoryID at 0.
            long.TryParse((string)payload["categoryId"], out long categoryID);
            string categoryName = payload?["categoryName"]?.ToString();

            List<Category> cats = new List<Category>();

            if (categoryName != null)
            {
                string[] catNames = categoryName.Split(new string[] { " >> " }, StringSplitOptions.RemoveEmptyEntries);
                JToken[] catIDs = payload["categoryIdHierarchy"]?.ToArray();
                int j = 0;

                for (int i = catNames.Count() - 1; i >= 0; i--)
                {
                    if (catNames.Last() == catNames[i])
                        cats.Add(new Category()
                        {
                            CategoryId = categoryID,
                            CategoryName = catNames[i],
                            CategoryBriefName = catNames[i]
                        });
                    else
                    {
                        Category c = new Category()
                        {
                            CategoryName = catNames[i],
                            CategoryBriefName = catNames[i]
                        };

                        // Levels beyond the length of the hierarchy array, or all levels when the
                        // array is absent, keep the default CategoryId.
                        if (catIDs != null && catIDs.Length > j)
                        {
                            long.TryParse((string)catIDs[j], out long id);
                            c.CategoryId = id;
                            j++;
                        }

                        cats.Insert(0, c);
                    }
                }
            }

            return cats;
        }

        /// <summary>
        /// Adds every non-US region to Destinations. The cost comes from the first such region with
        /// a parsable shippingServiceCost. The payment type comes from the first non-US region and
        /// is not overwritten later. The scan stops at the first plain-string entry and keeps
        /// whatever was read before it.
        /// </summary>
        private static void SetInternationalShipping(JToken shipToLocations, InternationalShipping shipping) 
        {
            foreach (JToken shipToLocation in shipToLocations)
            {
                // shipToLocations is weirdly structured. Its entries may be plain strings
                // rather than objects, in which case there is nothing to read
                if (shipToLocation.Type == JTokenType.String)
                    return;

                string region = shipToLocation?["region"]?.ToString();

                // Lower-casing makes the match case-insensitive, so any casing of United States is
                // left out.
                if (region != null && region.ToLower() != "united states")
                {
                    shipping.Destinations.Add(ShippingDestinationExtensions.GetDestinationFromAPIValue(region));

                    if (shipping.Cost == null)
                    {
                        if (double.TryParse(shipToLocation?["shippingServiceCost"]?.ToString(), out double cost))
                            shipping.Cost = cost;
                    }

                    if (shipping.PaymentType == null)
                        shipping.SetPaymentType(shipToLocation["shippingType"]?.ToString() == "Flat" ? 
                            ShippingPaymentType.FlatRate : ShippingPaymentType.SeeDescription);
                }
            }
        }

        /// <summary>
        /// With no services listed, the type string alone chooses one default service: free, or
        /// paid at a cost of 0. Otherwise the first service costing zero or less, including an
        /// unparsable cost that reads as 0, becomes the free service. Every other service, even a
        /// later free one, is added as paid. For example, costs 0, 0 and 5.5 give one free service
        /// plus paid services at 0 and 5.5.
        /// </summary>
        private static void SetFlatShipping(JToken shippingSummary, DomesticShipping shipping) 
        {
            shipping.SetShippingPaymentTypeTo(ShippingPaymentType.FlatRate);

            JToken services = shippingSummary["shippingServices"];
            if (services == null)
            {
                string shippingType = shippingSummary["shippingType"].ToString();
                if (shippingType.Contains("Free"))
                    shipping.SetFreeShippingService(new ShippingService(ShippingMethod.Default));
                else if (shippingType.Contains("Flat"))
                    shipping.SetPaidShippingService(new ShippingService(ShippingMethod.Default), 0);

                return;
            }

            bool hasFreeService = false;
            foreach (JToken service in services) 
            {
                double.TryParse(service["shippingServiceCost"]?.ToString(), out double cost);
                if (cost <= 0 && !hasFreeService)
                {
                    shipping.SetFreeShippingService(new ShippingService(new ShippingMethod(service["code"]?.ToString(), service["name"]?.ToString())));
                    shipping.FreeShippingService.ServiceCode = service["code"]?.ToString();
                    hasFreeService = true;
                }
                else
                {
                    ShippingService ss = new ShippingService(new ShippingMethod(service["code"]?.ToString(), service["name"]?.ToString()));
                    ss.CostToAnywhere = cost;
                    ss.ServiceCode = service["code"]?.ToString();
                    shipping.PaidServices.Add(ss);
                }
            }

        }

        /// <summary>
        /// Sets the carrier only when its display name is found in ByDisplayName. Pounds and ounces
        /// default to 0 when missing, and the size comes from packageSize.
        /// </summary>
        private static void SetCalculatedShipping(JToken shippingSummary, DomesticShipping shipping)
        {
            shipping.SetShippingPaymentTypeTo(ShippingPaymentType.Calculated);

            string carrierName = shippingSummary?["carrier"]?.ToString();
            if (carrierName != null && ShippingCarrier.ByDisplayName.ContainsKey(carrierName))
                shipping.Carrier = ShippingCarrier.ByDisplayName[carrierName];

            double.TryParse(shippingSummary?["shippingLbs"]?.ToString(), out double lbs);
            shipping.Pounds = lbs;

            double.TryParse(shippingSummary?["shippingOz"]?.ToString(), out double oz);
            shipping.Ounces = oz;

            shipping.Size = PackageSizeExtensions.GetSizeFromDescription(shippingSummary?["packageSize"]?.ToString());

            JToken services = shippingSummary["shippingServices"];
            JToken calcServices = shippingSummary["calcShippingServices"];

            // Services are paired with calcShippingServices by index, so if either list is missing
            // or their lengths differ, no paid services are added.
            if (services == null || calcServices == null || calcServices.Count() != services.Count())
                return;

            for (int i = 0; i < services.Count(); i++) 
            {
                ShippingService ss = new ShippingService(new ShippingMethod(services[i]["code"]?.ToString(), services[i]["name"]?.ToString()));

                // Each paid service takes its method from shippingServices and its service code
                // from calcShippingServices at the same position.
                ss.ServiceCode = calcServices[i]["serviceCode"]?.ToString();
                shipping.PaidServices.Add(ss);
            }
        }
    }
}
