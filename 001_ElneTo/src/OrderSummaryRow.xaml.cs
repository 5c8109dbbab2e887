/*
 * Fills one summary row from an item. The row shows its thumbnail, or a camera icon when it has no
 * photo, and shows its title when it has one. The price is formatted as US currency, shown
 * unchanged when it fails to parse, and shown as "Free" when it is missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderSummaryRow : ContentView
    {
        public OrderSummaryRow(int parentPadding, Item item)
        {
            InitializeComponent();

            // If ThumbnailPhoto is null, both checks see null and the camera placeholder is used.
            if (item.ThumbnailPhoto?.LocalPath != null || item.ThumbnailPhoto?.RemoteUrl != null)
            {
                // Forget() starts the load without waiting, so the constructor returns before the
                // image appears.
                photo.AddPhotoAsync(item.ThumbnailPhoto, false, false, true).Forget();
            }
            else
            {
                var camera = new Photo("Images/ico_camera", true);
                photo.AddPhotoAsync(camera, false, false, false).Forget();
            }

            // A null or empty title leaves the label as the XAML set it.
            if (item.Title != null && item.Title.Length > 0)
            {
                this.itemTitle.Text = item.Title;
            }

            if (item.Price != null && item.Price.Length > 0)
            {
                string price = item.Price;

                double val;
                // The server's prices use a dot decimal, so they are parsed with en-US whatever
                // the device's culture.
                bool ok = double.TryParse(price, NumberStyles.Number, new CultureInfo("en-US"), out val);
                if (ok)
                {
                    // E.g. "1,234.5" parses to 1234.5 and shows "$1,234.50".
                    price = string.Format(new CultureInfo("en-US"), "{0:C2}", val);
                }
                else
                {
                    // The unparsed string is still shown below; only the event is logged.
                    Analytics.TrackEvent("Unable to parse price", new Dictionary<string, string>() {
                        { "price", price }
                    });
                }

                this.priceLabel.Text = price;
            }
            else
            {
                this.priceLabel.Text = "Free";
            }
        }
    }
}
