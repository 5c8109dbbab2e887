/*
 * Shows a popup that copies a listing under a new, editable title, lists the copy and adds it to
 * the booth's item collection. The Duplicate button starts the spinner and runs DuplicateListing.
 * On success the popup closes itself. On failure it stays open with an alert and the spinner
 * stopped, so the user can change the title and try again.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    public partial class DuplicateListingPopup : PopupPage
    {
        public DuplicateListingPopup(Item i)
        {
            InitializeComponent();

            // The prefilled title differs from the source title, e.g. "Lamp" becomes "Copy of
            // Lamp"; the error handling below treats ItemAlreadyExists as a clash with an existing
            // title.
            titleEntry.Text = "Copy of " + i.Title;
            duplicate.SetText("Duplicate", Common.BoothColor);
            cancel.SetText("Cancel", Common.BoothColor);

            duplicate.SetLayoutOptions(LayoutOptions.Center, LayoutOptions.Center);
            cancel.SetLayoutOptions(LayoutOptions.Center, LayoutOptions.Center);

            duplicate.OnClicked += async () => {
                spinner.IsRunning = true;
                await DuplicateListing(i, titleEntry.Text);
            };

            cancel.OnClicked += async () => {
                await Navigation.PopPopupAsync();
            };
        }
        async Task DuplicateListing(Item item, string newTitle)
        {
            try
            {
                var boothItems = await BoothItems.GetInstanceAsync();
                Item newItem = item.Copy(newTitle);
                // Photos are fetched before ListItemAsync, and the copy joins boothItems only
                // after listing succeeds, so any failure along the way leaves the local collection
                // unchanged.
                if (!newItem.AreAllPhotosDownloaded())
                {
                    await newItem.DownloadAllPhotos();
                }
                await LandeTor.ListItemAsync(newItem, true);
                boothItems.Items.Items.Add(newItem);

                await Navigation.PopPopupAsync();
            }
            catch (Exception ex)
            {
                // Errors are sorted by message text. ItemAlreadyExists gets a title-clash alert,
                // "task was canceled" gets a timeout alert, and anything else shows the raw
                // message.
                var alertTitle = ex.Message.Contains("ItemAlreadyExists") ? "Duplicate Title Error" : "Error";
                var errorMessage = ex.Message.Contains("ItemAlreadyExists")
                    ? "You already have an item with the same title so we were unable to duplicate this item. Please enter a different title."
                    : ex.Message.Contains("task was canceled")
                        ? "The request to duplicate your listing timed out. Please try again. "
                        : "The request to duplicate your listing failed: " + ex.Message;

                await DisplayAlert(alertTitle, errorMessage, "Ok");
                Common.ReportError(ex, new string[] { "ItemAlreadyExists" });

                spinner.IsRunning = false;
            }
        }
    }
}
