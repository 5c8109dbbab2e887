/*
 * Runs the last step of an item listing form: it edits the price, summarizes the chosen shipping,
 * and submits the item. The constructor wires the nav bar's right button to the submit flow. That
 * flow warns about missing required info, hides the form behind a spinner, copies edits onto the
 * original item when updating, and calls the listing API. On success it invalidates cached booth
 * items and leaves the page; on failure it restores the form. The shipping buttons push pages that
 * receive the same Item, and OnAppearing rebuilds both shipping summaries from it each time the
 * page shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemFormFourthPage : ContentPage
    {
        /// <summary>
        /// The item being built or edited; the shipping pages pushed from here get this same
        /// instance, and OnAppearing reads it again on each return.
        /// </summary>
        private Item item;
        /// <summary>
        /// Null for a new listing; when set, the edits are copied onto it with Item.CopyInfo just
        /// before the request.
        /// </summary>
        private Item originalItem;

        /// <summary>
        /// Starts a blank item with no original, so the flow lists a new item.
        /// </summary>
        public ItemFormFourthPage() : this(new Item(), null)
        {
        }

        public ItemFormFourthPage(Item item, Item originalItem)
        {
            InitializeComponent();
            this.item = item;
            this.originalItem = originalItem;
            price.SetKeyboard(Keyboard.Numeric);
            NavigationPage.SetHasNavigationBar(this, false);
            navBar.SetCurrentStep(4);

            // Action button
            navBar.ConfigureRightButton(async () =>
            {
                // A null ID means a new listing ("LIST ITEM"); any ID means an update, matching
                // the button text passed below.
                Analytics.TrackEvent($"Tapped on {(item.ID == null ? "LIST ITEM" : "UPDATE ITEM")}");

                if (item.IsMissingRequiredInfo())
                {
                    // DisplayAlert returns true for "Save" and false for "Edit Item"; false stops
                    // here so the user can fill the fields, true falls through and submits anyway.
                    if (!await DisplayAlert("Some required fields are missing.", "Your item will not be listed until these fields are resolved.", "Save", "Edit Item"))
                    {
                        Analytics.TrackEvent("Chose to add missing info");
                        return;
                    }
                    else
                    {
                        Analytics.TrackEvent("Chose to list item with info missing");
                    }
                }

                // The form and the nav bar are hidden while the request runs, so the button can't
                // send the item twice. They are shown again only on failure, since success leaves
                // the page.
                layoutSansNavBar.IsVisible = false;
                navBar.IsVisible = false;
                spinner.IsVisible = true;
                spinner.IsRunning = true;

                try
                {
                    // Update item
                    if (originalItem != null)
                    {
                        // Runs before the request so the original object holds the edited values,
                        // with the current title passed as the third argument.
                        Item.CopyInfo(item, originalItem, item.Title);
                    }

                    await LandeTor.ListItemAsync(item, true);
                    Analytics.TrackEvent("List item API request was successful");
                }
                catch (Exception e)
                {
                    // The message is picked by substring: "ItemAlreadyExists" gives the
                    // duplicate-title text, "task was canceled" (the text of a canceled task)
                    // gives the timeout text, and anything else embeds the raw message.
                    string message = e.Message.Contains("ItemAlreadyExists")
                        ? "You already have an item with the same title so we were unable to list this item. Please consider renaming your item and trying to list again."
                        : e.Message.Contains("task was canceled")
                            ? "The request to list your item timed out. Please try again. "
                            : $"The request to list your item failed: {e.Message}";
                    await DisplayAlert(e.Message.Contains("ItemAlreadyExists") ? "Duplicate Title Error" : "Error", message, "Ok");
                    // Restores the form and nav bar so the user can edit and retry.
                    layoutSansNavBar.IsVisible = true;
                    navBar.IsVisible = true;
                    spinner.IsVisible = false;
                    spinner.IsRunning = false;

                    // Reported after the UI is restored, passing the same duplicate marker checked
                    // above.
                    Common.ReportError(e, new[] { "ItemAlreadyExists" });
                    return;
                }

                // End
                BaseSingletonModel.InvalidateModel(typeof(BoothItems));
                // Reached only on success, since the catch returns; the cached booth items are
                // invalidated first so they are reloaded rather than shown stale.
                await BaseContentPage.GoBack(this, 4);
            }, Common.BoothColor, item.ID == null ? "LIST ITEM" : "UPDATE ITEM");

            // Set default UI for shipping
            ResetDomesticShippingUI();

            // Configure domestic shipping
            shippingInTheUSButton.SetOnTap(async () =>
            {
                // Passes the shared item, whose shipping data SetDomesticShippingUI reads when
                // this page reappears.
                await Navigation.PushAsync(new ChooseDomesticPaymentType(item));
            });

            // Configure international shipping
            otherCountriesButton.SetOnTap(async () =>
            {
                await Navigation.PushAsync(new ChooseInternationalPaymentType(item));
            });

            // Update title if editing item
            if (item.ID != null)
            {
                navBar.SetMainText("Update item");

                // Checked only once, here; typing a price later doesn't hide the warning.
                if (item.Price == null || item.Price.Length == 0)
                {
                    missingPrice.IsVisible = true;
                }
            }

            price.SetBackgroundText("$");
            price.SetAlignment(TextAlignment.End);
            // Shows the stored price, then every edit writes the raw text back to item.Price.
            price.SetText(item.Price);
            price.SetOnTextChanged(obj => item.Price = price.GetText());
        }

        public static string GetShippingServiceDescription(string paymentType, ShippingService service)
        {
            // A cost above zero is appended in US dollars whatever the device culture: a service
            // with cost 5 gives "Flat rate: <method>, $5.00"; zero or less shows only the method.
            if (service.CostToAnywhere > 0)
            {
                return $"{paymentType}: {service.Method.ShortDisplayValue}, {service.CostToAnywhere.ToString("C2", new CultureInfo("en-US"))}";
            }
            else
            {
                return $"{paymentType}: {service.Method.ShortDisplayValue}";
            }
        }

        public static string GetInternationalShippingDescription(ShippingPaymentType paymentType, int? numRegions, double? cost)
        {
            if (paymentType == ShippingPaymentType.FlatRate)
            {
                // Example: 3 regions at 12.5 gives "Ship to 3 regions for $12.50"; every type
                // other than FlatRate gets the see-description text.
                return string.Format(new CultureInfo("en-US"), "Ship to {0} regions for {1:C2}", numRegions, cost);
            }
            else
            {
                return $"See the item description for shipping to {numRegions} regions";
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Reset UI
            ResetDomesticShippingUI();

            // Update flags
            SetDomesticShippingUI();
            SetInternationalShippingUI();
        }

        private void SetDomesticShippingUI()
        {
            // Configure domestic shipping
            var shipping = item.DomesticShipping;
            // See-description shows only its display value, with no service rows.
            if (shipping.PaymentType == ShippingPaymentType.SeeDescription)
            {
                shippingInTheUSButton.SetText(ShippingPaymentType.SeeDescription.DisplayValue, Color.Black);
            }
            else
            {
                // The free service is shown only for flat rate: as an extra row when paid services
                // exist, otherwise as the button text itself.
                if (shipping.FreeShippingService != null && shipping.PaymentType == ShippingPaymentType.FlatRate)
                {
                    string paymentType = "Free shipping";
                    if (shipping.PaidServices != null && shipping.PaidServices.Count > 0)
                    {
                        StackLayout serviceLabel = GetShippingServiceLabel(paymentType, shipping.FreeShippingService);
                        chosenDomesticServicesList.Children.Add(serviceLabel);
                    }
                    else
                    {
                        shippingInTheUSButton.SetText(GetShippingServiceDescription(paymentType, shipping.FreeShippingService), Color.Black);
                    }
                }

                if (shipping.PaidServices != null)
                {
                    foreach (var service in shipping.PaidServices)
                    {
                        // Every type other than FlatRate is labelled "Calculated".
                        string paymentType = shipping.PaymentType == ShippingPaymentType.FlatRate ? "Flat rate" : "Calculated";
                        // The last paid service goes on the button and earlier ones become rows
                        // above it; with services A, B and C, A and B are rows and C is on the
                        // button.
                        if (shipping.PaidServices.IndexOf(service) == shipping.PaidServices.Count - 1)
                        {
                            shippingInTheUSButton.SetText(GetShippingServiceDescription(paymentType, service), Color.Black);
                        }
                        else
                        {
                            StackLayout serviceLabel = GetShippingServiceLabel(paymentType, service);
                            chosenDomesticServicesList.Children.Add(serviceLabel);
                        }
                    }
                }
            }
        }

        private void SetInternationalShippingUI()
        {
            // Gray default text, replaced only when at least one destination exists; null
            // Destinations gives a null count and keeps the default.
            otherCountriesButton.SetText("No shipping outside the US", Color.Gray);
            var paymentType = item.InternationalShipping.PaymentType;
            var cost = item.InternationalShipping.Cost;
            var destinationSize = item.InternationalShipping.Destinations?.Count;
            if (destinationSize != null && destinationSize > 0)
            {
                otherCountriesButton.SetText(GetInternationalShippingDescription(paymentType, destinationSize, cost), Color.Black);
            }
        }

        private void ResetDomesticShippingUI()
        {
            // Also runs in the constructor, so the button shows "None selected" before the first
            // OnAppearing.
            chosenDomesticServicesList.Children.Clear();
            shippingInTheUSButton.SetText("None selected", Color.Gray);
        }

        private static StackLayout GetShippingServiceLabel(string paymentType, ShippingService service)
        {
            string text = GetShippingServiceDescription(paymentType, service);
            // The top padding of 10 spaces the stacked service rows apart.
            var layout = new StackLayout() { Spacing = 0, Padding = new Thickness(0, 10, 0 ,0) };
            layout.Children.Add(new Label() { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), Text = text });
            return layout;
        }
    }
}
