/*
 * Loads and keeps the booth's item listing as one shared singleton model. GetInstanceAsync creates
 * the instance and loads it only when none was stored yet. ReloadAsync gets the current user, then
 * requests the current page for the booth, filtered by Keywords, and parses the result into Items.
 * An error saying the booth must first be activated marks the booth offline and keeps the
 * instance; any other error invalidates the model and is rethrown.
 */
using System;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace ElneTo
{
    public class BoothItems : BaseSingletonModel
    {
        public PageContainer<Item> Items;

        public bool IsBoothOffline { private set; get; } = false;

        public string BoothOfflineErrorMessage { set; get; }

        public string Keywords { get; set; }
        public int TotalNumBoothItems { get; set; } = 0;

        public static async Task<BoothItems> GetInstanceAsync()
        {
            // This is read before SingletonInstance is called, so the load runs only when no
            // instance existed beforehand.
            var retrieveBoothItems = !HasValueForType(typeof(BoothItems));
            var boothItems = (BoothItems) SingletonInstance(typeof(BoothItems), () => new BoothItems());
            if (retrieveBoothItems)
                await boothItems.ReloadAsync();
            return boothItems;
        }

        public async Task ReloadAsync()
        {
            try
            {
                var userInfo = await UserInfo.GetCurrentUserAsync();
                await RequestBoothItemsAsync(userInfo);
                // A booth that loads is online again.
                IsBoothOffline = false;
            }
            catch (Exception e)
            {
                // Only the activation error is absorbed here, and the model is kept so callers can
                // show BoothOfflineErrorMessage.
                if (e.Message != null &&
                    e.Message.Contains("booth must first be activated"))
                {
                    IsBoothOffline = true;
                    if (e.Message != null && e.Message.Length > 0)
                        BoothOfflineErrorMessage = e.Message;
                }
                else
                {
                    // Other failures are rethrown after the model is invalidated.
                    InvalidateModel(typeof(BoothItems));
                    throw e;
                }
            }

        }

        private async Task RequestBoothItemsAsync(UserInfo userInfo)
        {
            // Before anything has loaded, Items is null and page 1 is requested; later calls ask
            // again for the current page.
            var payload = await LandeTor.GetBoothItemsAsync(Keywords, 
                                                                Items == null ? 1 : Items.CurrPage,
                                                                userInfo.BoothName);
            ParseItems(payload);
        }

        private void ParseItems(JObject payload)
        {
            Items = ItemAdapter.FromJson(payload);
            // The total is only taken from an unfiltered listing, so a keyword search leaves the
            // booth's total count unchanged.
            if (Keywords == null || Keywords.Length == 0)
                TotalNumBoothItems = Items.NumItemsAcrossAllPages;
            TimeLastUpdated = DateTime.Now;
        }
    }
}
