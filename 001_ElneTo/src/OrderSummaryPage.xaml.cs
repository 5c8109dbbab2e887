/*
 * Builds a read-only summary screen for one transaction, filling the status banner, item rows,
 * prices, order details and buyer info once in the constructor. It then sets up the second action
 * button according to the transaction's exact type and status. Sales awaiting shipping or already
 * shipped get a tracking button that opens UpdateTrackingInfo, and its label is recomputed from
 * the stored status each time the page appears. Offers get an accept button that calls the shared
 * Transactions model, then invalidates it and pops the page.
 */
using System;
using System.Globalization;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderSummaryPage : ContentPage
    {
        /// <summary>
        /// Kept so the button handlers and OnAppearing can read it after construction.
        /// </summary>
        Transaction transaction;

        public OrderSummaryPage(Transaction t)
        {
            InitializeComponent();

            this.transaction = t;

            // The page's own navBar takes the place of the system navigation bar, so the title
            // goes on navBar.
            NavigationPage.SetHasNavigationBar(this, false);
            this.navBar.HideProgress();
            this.navBar.HideRightButton();
            this.navBar.SetMainText("Order Summary");

            // AwaitingPayment shows the banner with its XAML-defined text and color. Any other
            // status not listed here leaves statusView's visibility as the XAML sets it.
            if (transaction.Status == Transaction.OrderStatus.AwaitingPayment)
            {
                this.statusView.IsVisible = true;
            }
            else if (transaction.Status == Transaction.OrderStatus.AwaitingShipping)
            {
                this.statusView.IsVisible = true;
                this.statusLabel.Text = "Awaiting shipping details";
                this.statusLabel.TextColor = Color.Black;
            }
            else if (transaction.Status == Transaction.OrderStatus.Shipped)
            {
                this.statusView.IsVisible = true;
                this.statusLabel.Text = "Shipped";
                this.statusLabel.TextColor = Color.Black;
            }

            // add items and dividers
            foreach (Item item in transaction.Items)
            {
                // Each row is followed by a Divider, so a divider also follows the last item.
                this.items.Children.Add(new OrderSummaryRow(40, item));
                this.items.Children.Add(new Divider());
            }

            // subtotal and total
            this.subtotal.Text = transaction.Subtotal > 0 ? String.Format(new CultureInfo("en-US"), "{0:C2}", transaction.Subtotal) : "Free";
            this.shippingCost.Text = transaction.ShippingCost > 0 ? String.Format(new CultureInfo("en-US"), "{0:C2}", transaction.ShippingCost) : "Free";
            this.total.Text = transaction.Total > 0 ? String.Format(new CultureInfo("en-US"), "{0:C2}", transaction.Total) : "Free";

            // order id and date
            this.orderId.Text = transaction.ID != null ? "Order " + transaction.ID : "";
            this.date.Text = transaction.DateSoldDisplayStr != null ? transaction.DateSoldDisplayStr : "";

            // buyer
            this.buyer.Text = transaction.Buyer != null ? transaction.Buyer : "Not available";

            // address
            this.address.Text = transaction.BuyerAddress != null ? transaction.BuyerAddress : "Not available";

            // message buyer button
            this.messageBuyerButton.SetText("MESSAGE BUYER", Common.OrdersColor);
            this.messageBuyerButton.OnClicked += async delegate
            {
                await Navigation.PushAsync(new NewBmailPage(this.transaction));
            };


            // tracking info button
            if (transaction.GetType() == typeof(Sale) && (transaction.Status == Transaction.OrderStatus.AwaitingShipping || transaction.Status == Transaction.OrderStatus.Shipped))
            {
                this.UpdateTrackingInfoButtonLabel();

                this.markAsShippingButton.OnClicked += async delegate
                {
                    await Navigation.PushAsync(new UpdateTrackingInfo((Sale)transaction));
                };
            }
            else if (transaction.GetType() == typeof(Sale))
            {
                // Sales in other statuses, such as AwaitingPayment, get no shipping action.
                this.markAsShippingButton.Hide();
            }
            else if (transaction.GetType() == typeof(Offer))
            {
                this.markAsShippingButton.SetText("ACCEPT OFFER", Common.OrdersColor);
                this.markAsShippingButton.OnClicked += async delegate
                {
                    try
                    {
                        Transactions txModel = await Transactions.GetInstanceAsync();
                        // AcceptOfferAsync takes the offer's position in the shared Offers list,
                        // not the offer itself; the list may have been reloaded, so it is found by ID.
                        await txModel.AcceptOfferAsync(txModel.Offers.Items.FindIndex(o => o.ID == transaction.ID));
                    }
                    catch
                    {
                        await DisplayAlert("Error", "Sorry, this offer cannot be accepted at this time", "Ok");
                        return;
                    }

                    // The model is invalidated and the page popped only after a successful accept.
                    BaseSingletonModel.InvalidateModel(typeof(Transactions));
                    await Navigation.PopAsync();
                };
            }
        }

        #region {{ Overridden Methods }}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, including the first, so the label follows the current
            // status after returning from a pushed page. Statuses other than AwaitingShipping and
            // Shipped leave the text unchanged, so an Offer keeps its "ACCEPT OFFER" label.
            this.UpdateTrackingInfoButtonLabel();
        }

        #endregion

        #region {{ Private Methods }}

        void UpdateTrackingInfoButtonLabel()
        {
            if (this.transaction.Status == Transaction.OrderStatus.AwaitingShipping)
            {
                this.markAsShippingButton.SetText("MARK SHIPPED", Common.OrdersColor);
            }
            else if (this.transaction.Status == Transaction.OrderStatus.Shipped)
            {
                this.markAsShippingButton.SetText("UPDATE TRACKING INFO", Common.OrdersColor);
            }
        }

        #endregion
    }
}
