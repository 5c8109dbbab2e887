/*
 * Describes one item-specific field that a category offers: its label, its input control type and
 * its allowed option values. The async loader takes the last category in an item's chosen path,
 * fetches that category's traits, turns each entry into one of these objects and adds it to the
 * item's specifics, with highlighted names such as brand or upc moved to the front. A failed fetch
 * is reported and passed to the caller's callback as a message. A static table gives directions, a
 * tip and a keyboard for UPC and MPN, looked up by title.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using Json=Newtonsoft.Json;

namespace ElneTo {
	public class AvailableTrait {

        public ObservableCollection<string> Options { get; set;}

		public string HtmlControl { get; set;}

		public string Name { get; set;}

        /// <summary>
        /// Returns a new copy of this object that is identical to this object
        /// </summary>
        public AvailableTrait Copy() {
            // Options goes into a new collection, so adding or removing options on the copy leaves
            // the original's list unchanged.
            return new AvailableTrait(){
                Options = new ObservableCollection<string>(Options),
                HtmlControl = HtmlControl,
                Name = Name
            };
        }

        public static async System.Threading.Tasks.Task RequestAndSetTraitsAsync(Item item, Action<string> onError) {
            // Uses the last category in the path, the one chosen most recently. If Specifics or
            // Categories is null or empty, this gives null and the method returns without adding
            // any traits.
            Category category = item.Specifics?.Categories?.LastOrDefault();
            if (category == null) {
                return;
            }
            Json.Linq.JObject resp = null;
            try {
                resp = await LandeTor.GetCategoryTraitsAsync((int)category.CategoryId);
            } catch (Exception e) {
                Common.ReportError(e);
                // Returning here adds no traits, so AvailableTraits keeps whatever it held before
                // the call.
                onError("Unable to get traits for the category you have chosen due to: " + e.Message);
                return;
            }

            // Each trait is put into item.Specifics as it is read. The list builds up across the loop
            // instead of being replaced in one step.
            foreach (var traitObj in resp["getCategoryTraitsResponse"]?["traitArray"] ?? new Json.Linq.JArray()) {
                string name = traitObj["label"]?.ToString();
                string htmlControl = traitObj["htmlInputType"]?.ToString();

                var availTrait = new AvailableTrait() {
                    Name = name,
                    HtmlControl = htmlControl
                };

                var values = traitObj["traitValues"] as Json.Linq.JArray;
                // Options starts empty even when the response has no traitValues array, so callers
                // get an empty collection rather than null.
                availTrait.Options = new ObservableCollection<string>();
                if(values != null) {
                    for(int j=0; j < values.Count; j++) {
                        // Option names are HTML-decoded, so "&amp;" becomes "&"; entries named "-"
                        // are not kept as options.
                        string optionName = WebUtility.HtmlDecode(values[j]["name"].ToString());
                        if(optionName != "-") {
                            availTrait.Options.Add(optionName);
                        }
                    }
                }

                // The label is lowercased to match the lowercase list, so "Brand" counts. Each
                // match is inserted at index 0, so highlighted traits end up in reverse arrival
                // order: brand then mpn gives mpn, brand, then the others.
                if(GoogleAttributesToHighlight.Contains(availTrait.Name.ToLower())) {
                    //at beginning
                    item.Specifics.AddTrait(availTrait, true);
                }else {
                    //at end
                    item.Specifics.AddTrait(availTrait);
                }
            }
        }

        public static List<string> GoogleAttributesToHighlight = new List<string>(){
            "brand", "condition",  "isbn", "manufacturer", "mpn", "upc"
        };
        static List<KnownTrait> KnownTraitsToDescribe = new List<KnownTrait>(){
            new KnownTrait(
                "Enter a UPC number",
                "This is a 12-digit number",
                "UPC",
                Keyboard.Numeric
            ),
            new KnownTrait(
                "Enter a MPN number",
                "This is a series of numbers and/or letters given by the manufacturer",
                "MPN",
                Keyboard.Default
            )
        };

        /// <summary>
        /// Matches Title ignoring case, so "upc" finds the UPC entry; any title not in the table
        /// gives null.
        /// </summary>
        public static KnownTrait GetKnownTrait(string title) {
            foreach(var knownTrait in KnownTraitsToDescribe) {
                if(knownTrait.Title.ToLower() == title.ToLower()) {
                    return knownTrait;
                }
            }
            return null;
        }

        public class KnownTrait {
            public string Directions {get; private set;}
            public string Tip { get; private set; }
            public string Title { get; private set; }
            public Keyboard PertinentKeyboard { get; private set; }

            public KnownTrait(string directions, string tip, string title, Keyboard keyboard) {
                Title = title;
                Directions = directions;
                Tip = tip;
                PertinentKeyboard = keyboard;
            }
        }
	}
}
