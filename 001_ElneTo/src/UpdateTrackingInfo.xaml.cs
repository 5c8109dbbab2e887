/*
 * Page for recording the shipment of a sale. It shows the item titles and the buyer, then takes
 * notes, a carrier from a fixed list and a tracking number, and sends them through
 * sale.MarkShipped. The same button reads MARK SHIPPED for sales awaiting shipping and UPDATE
 * TRACKING INFO for any other status.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    public partial class UpdateTrackingInfo : BaseContentPage
    {
        public UpdateTrackingInfo(Sale sale)
        {
            InitializeComponent();

            itemTitles.Text = sale.AllItemTitles;
            whenAndByWhom.Text = $"Purchased by {sale.Buyer} on {sale.DateSold}";

            cancel.SetText("CANCEL", Common.OrdersColor);
            updateTracking.SetText(sale.Status == Transaction.OrderStatus.AwaitingShipping ? "MARK SHIPPED" : "UPDATE TRACKING INFO", Common.OrdersColor);
            updateTracking.OnClicked += async () => {
                Analytics.TrackEvent("Tapped on 'Mark Shipped'");
                indicator.IsRunning = true;
                try
                {
                    await sale.MarkShipped(notesEntry.Text, shippedWithPicker.Items[shippedWithPicker.SelectedIndex], trackingEntry.Text);
                    // Only a sale still awaiting shipping has its local status moved to Shipped; a
                    // tracking update on a sale in any other status leaves the status as it was.
                    if (sale.Status == Transaction.OrderStatus.AwaitingShipping)
                    {
                        sale.Status = Transaction.OrderStatus.Shipped;
                    }
                }
                catch (Exception e)
                {
                    Common.ReportError(e);
                    DisplayException("Unable to mark your sale as shipped", e);
                }
                // Reached after success or after a reported error, so the indicator stops and the
                // page closes either way.
                indicator.IsRunning = false;
                await Navigation.PopAsync();
            };
            cancel.OnClicked += async () => {
                await GoBackOnePage(this);
            };

            // Carrier choices offered in the picker.
            shippedWithPicker.ItemsSource = new List<string>
            {
                "UPS",
                "USPS",
                "Fedex",
                "International",
                "Other"
            };
        }
    }
}
