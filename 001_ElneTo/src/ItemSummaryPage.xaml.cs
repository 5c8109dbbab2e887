/*
 * Shows a read-only summary of one listing item and offers edit, delete, duplicate and
 * reserve-or-publish actions on it. The constructor wires the navigation bar and the action
 * buttons once, while OnAppearing refills every field from the item each time the page is shown.
 * Missing required values (title, quantity, price) are drawn in red with an asterisk and an
 * explanation line. AddShippingInfo builds the shipping rows using the description helpers of
 * ItemFormFourthPage. Each action handler shows a progress indicator and calls the service, then
 * pops back on success or reports and displays the error on failure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Rg.Plugins.Popup.Extensions.NavigationExtension;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemSummaryPage : BaseContentPage
    {
        /// <summary>
        /// The item passed to the constructor; every handler and OnAppearing read this same
        /// instance, and the reserve and publish handlers change its status.
        /// </summary>
        private Item item;

        public ItemSummaryPage(Item i)
        {
            InitializeComponent();
            this.item = i;
            NavigationPage.SetHasNavigationBar(this, false);

            navBar.HideProgress();
            // The edit page gets the same item. Because OnAppearing reads the item afresh whenever
            // this page reappears, the summary is rebuilt on return.
            navBar.ConfigureRightButton(async () =>
            {
                await Navigation.PushAsync(new ItemFormFirstPage(i));
            }, Common.BoothColor, "EDIT");
            navBar.SetMainText("Listing");

            // Buttons are wired here rather than in OnAppearing, so each click handler is attached
            // only once however often the page appears.
            this.SetUpDeleteListingButton();
            this.SetUpReservePublishButton();
            this.SetUpDuplicateListingButton();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The indicator covers the setup below and is hidden again, with the content revealed,
            // at the end of OnAppearing.
            this.indicator.IsVisible = true;

            if (!string.IsNullOrEmpty(item.Sku))
            {
                this.skuContainer.IsVisible = true;
                this.skuDivider.IsVisible = true;
                this.sku.Text = item.Sku;
            }
            else
            {
                this.skuContainer.IsVisible = false;
                this.skuDivider.IsVisible = false;
            }
            // The title check must stay before the quantity and price checks: it is the only place
            // that hides requiredExplanation, and the later checks can only show it again, so a
            // missing quantity or price keeps the explanation visible even when a title exists.
            if(string.IsNullOrEmpty(item.Title))
            {
                this.title.Text = "This item has no title";
                this.title.TextColor = Color.Red;
                this.titleAsterisk.IsVisible = true;
                this.requiredExplanation.IsVisible = true;
            }
            else
            {
                this.title.Text = item.Title;
                this.title.TextColor = Color.Black;
                this.titleAsterisk.IsVisible = false;
                this.requiredExplanation.IsVisible = false;
            }

            // A null, zero or negative quantity counts as missing and shows a red "0".
            if (item.Quantity != null && item.Quantity > 0)
            {
                this.quantity.Text = string.Format("Qty: {0}", item.Quantity);
                this.quantityAsterisk.IsVisible = false;
            }
            else
            {
                var labelToFormat = new FormattedString();
                labelToFormat.Spans.Add(new Span { Text = "Qty: ", ForegroundColor = Color.Black });
                labelToFormat.Spans.Add(new Span { Text = "0", ForegroundColor = Color.Red });
                this.quantity.FormattedText = labelToFormat;
                this.quantityAsterisk.IsVisible = true;
                this.requiredExplanation.IsVisible = true;
            }

            // Parsing uses en-US rules whatever the device culture, with NumberStyles.Number
            // allowing a sign, thousands separators and a decimal point but no currency symbol.
            // For example, "1,234.5" becomes 1234.5 and displays as "$1,234.50", while "$12" fails
            // to parse and shows a red "$0.00".
            var successfulParse = double.TryParse(item.Price, NumberStyles.Number, new CultureInfo("en-US"), out double price);
            if (item.Price == null || !successfulParse)
            {
                this.cost.Text = "$0.00";
                this.cost.TextColor = Color.Red;
                this.costAsterisk.IsVisible = true;
                this.requiredExplanation.IsVisible = true;
            }
            else
            {
                this.cost.Text = string.Format(new CultureInfo("en-US"), "{0:C2}", price);
                this.cost.TextColor = Color.Black;
                this.costAsterisk.IsVisible = false;
            }

            Photo photo = item.GetRepresentativePhoto();
            if (photo != null)
            {
                // The photo load is not awaited, so the rest of the page fills in while the image
                // arrives.
                this.mainPhoto.AddPhotoAsync(photo, isMain: false, shouldShowDelete: false, shouldMakeSquare: true).Forget();
            }
            else
            {
                // Clearing the photo matters on reappearance, when an earlier photo may still be
                // shown.
                this.mainPhoto.RemovePhoto();
            }

            this.category.Text = item.Specifics.GetCategoriesAsString();

            // A null or empty description is replaced by a placeholder, and the same text feeds
            // both the HTML web view and the plain label.
            string sourceDescription = item.Description == null || item.Description.Length == 0 ? "This item has no description" : item.Description;
            this.descriptionWebview.Source = new HtmlWebViewSource
            {
                Html = sourceDescription
            };
            this.description.Text = sourceDescription;
            this.shouldRenderHtml.SetText("Display HTML");
            this.shouldRenderHtml.MoveCheckToRight();
            // The first action shows the rendered HTML and hides the plain label; the second does
            // the reverse.
            this.shouldRenderHtml.SetOnTapped(() =>
            {
                this.descriptionWebview.IsVisible = true;
                this.description.IsVisible = false;
            }, () =>
            {
                this.descriptionWebview.IsVisible = false;
                this.description.IsVisible = true;
            });

            List<AppliedTrait> appliedTraits = item.Specifics.AppliedTraits;
            if (appliedTraits != null && appliedTraits.Count > 0)
            {
                this.traitsContainer.IsVisible = true;
                // Old rows are cleared because OnAppearing runs on every appearance and would
                // otherwise append duplicates.
                this.traits.Children.Clear();
                foreach (var trait in appliedTraits)
                {
                    TraitRow traitRow = new TraitRow(trait.Name);
                    // A trait's values are joined with ", " into one line.
                    traitRow.SetChosenValue(string.Join(", ", trait.Value));
                    traitRow.HideCheck();
                    // The divider is dropped on the row that matches the list's last element, so
                    // the list ends without a trailing line.
                    if (appliedTraits[appliedTraits.Count - 1] == trait)
                    {
                        traitRow.HideDivider();
                    }

                    this.traits.Children.Add(new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            traitRow
                        }
                    });
                }
            }
            else
            {
                this.traitsContainer.IsVisible = false;
            }

            this.AddShippingInfo();

            this.indicator.IsVisible = false;
            this.itemContent.IsVisible = true;
        }

        /// <summary>
        /// Rebuilds the shipping section from the item: a "Ship to US" header when domestic
        /// shipping has free or paid options, one grey line per paid service, a line for the free
        /// service, then an international header and summary line when destinations exist.
        /// </summary>
        private void AddShippingInfo()
        {
            // Cleared for the same reason as the trait rows, since this runs from every
            // OnAppearing.
            this.shipping.Children.Clear();

            if (this.item.DomesticShipping != null && this.item.DomesticShipping.HasFreeOrPaidShipping())
            {
                this.shipping.Children.Add(new StackLayout
                {
                    Padding = new Thickness(10, 10, 10, 0),
                    Children =
                    {
                        new Label { Text = "Ship to US" }
                    }
                });
            }

            if (this.item.DomesticShipping != null && this.item.DomesticShipping.PaidServices != null && this.item.DomesticShipping.PaidServices.Count > 0)
            {
                foreach (ShippingService service in this.item.DomesticShipping.PaidServices)
                {
                    // Paid services are labelled "Flat rate" only for the FlatRate payment type;
                    // any other type is labelled "Calculated".
                    string shippingServiceDescription = ItemFormFourthPage.GetShippingServiceDescription(this.item.DomesticShipping.PaymentType == ShippingPaymentType.FlatRate ? "Flat rate" : "Calculated", service);
                    this.shipping.Children.Add(this.GetShippingLabel(shippingServiceDescription));
                }
            }

            if (this.item.DomesticShipping != null && this.item.DomesticShipping.FreeShippingService != null)
            {
                string shippingServiceDescription = ItemFormFourthPage.GetShippingServiceDescription("Free shipping", this.item.DomesticShipping.FreeShippingService);
                this.shipping.Children.Add(this.GetShippingLabel(shippingServiceDescription));
            }

            if (this.item.InternationalShipping != null && this.item.InternationalShipping.Destinations != null && this.item.InternationalShipping.Destinations.Count > 0)
            {
                this.shipping.Children.Add(new StackLayout
                {
                    Padding = new Thickness(10, 10, 10, 0),
                    Children =
                    {
                        new Label { Text = "Ship Internationally"}
                    }
                });
                double? cost = this.item.InternationalShipping.Cost;
                int? numberOfDestinations = this.item.InternationalShipping.Destinations?.Count;
                string shippingServiceDescription = ItemFormFourthPage.GetInternationalShippingDescription(this.item.InternationalShipping.PaymentType, numberOfDestinations, cost);
                this.shipping.Children.Add(this.GetShippingLabel(shippingServiceDescription));
            }

            // The container is made visible only when at least one row was added above.
            if (this.shipping.Children.Count > 0)
            {
                this.shippingContainer.IsVisible = true;
            }
        }

        /// <summary>
        /// Wraps one shipping description in a padded grey label so all service lines share the
        /// same indent.
        /// </summary>
        private StackLayout GetShippingLabel(string text)
        {
            return new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Children =
                {
                    new Label { Text = text, TextColor = Color.Gray }
                }
            };
        }

        private void SetUpDuplicateListingButton()
        {
            this.duplicateButton.SetText("DUPLICATE LISTING", Color.Black);

            // The indicator stays visible until the popup push completes.
            this.duplicateButton.OnClicked += async () =>
            {
                this.indicatorForActions.IsVisible = true;
                
                await Navigation.PushPopupAsync(new DuplicateListingPopup(item), true);

                this.indicatorForActions.IsVisible = false;
            };
        }

        private void SetUpDeleteListingButton()
        {
            this.deleteButton.SetText("DELETE LISTING", Color.Red);

            this.deleteButton.OnClicked += async () =>
            {
                try
                {
                    this.indicatorForActions.IsVisible = true;

                    // The booth's item collection is fetched before deleting, so a failure here
                    // leaves the listing untouched.
                    BoothItems boothItems = await BoothItems.GetInstanceAsync();
                    await item.DeleteAsync();
                    // The item leaves the local collection only after DeleteAsync succeeds, so a
                    // failed delete keeps it in the list.
                    boothItems.Items.Items.Remove(item);

                    this.indicatorForActions.IsVisible = false;
                    // After a successful delete the page is popped, because it would otherwise
                    // show a listing that no longer exists.
                    await Navigation.PopAsync();
                }
                catch (Exception e)
                {
                    // On any failure the indicator is hidden, the error is reported and a message
                    // is shown, and the page stays open.
                    this.indicatorForActions.IsVisible = false;
                    Common.ReportError(e);
                    DisplayException("Unable to delete this listing", e);
                }
            };
        }

        private void SetUpReservePublishButton()
        {
            // The button's role is fixed when the page is built: a for-sale item can be reserved,
            // a reserved or ready item can be published, and any other status hides the button.
            if (item.ItemStatus == Item.Status.ForSale)
            {
                this.reservePublishButton.SetText("RESERVE LISTING", Color.Black);

                this.reservePublishButton.OnClicked += async () =>
                {
                    // Captured so the catch block can restore the item's status if the listing
                    // call fails.
                    Item.Status statusBefore = item.ItemStatus;
                    try
                    {
                        this.indicatorForActions.IsVisible = true;

                        // The status is set before the call so that the listing request carries
                        // the new Reserved status; a failed call sets it back.
                        item.ItemStatus = Item.Status.Reserved;
                        await LandeTor.ListItemAsync(item);

                        this.indicatorForActions.IsVisible = false;
                        // On success the page returns to the previous screen.
                        await Navigation.PopAsync();
                    }
                    catch (Exception e)
                    {
                        item.ItemStatus = statusBefore;
                        this.indicatorForActions.IsVisible = false;
                        Common.ReportError(e);
                        DisplayException("Unable to publish this item", e);
                    }
                };
            }
            else if (item.ItemStatus == Item.Status.ReadyToPost || item.ItemStatus == Item.Status.Reserved)
            {
                this.reservePublishButton.SetText("PUBLISH FOR-SALE", Color.Black);

                this.reservePublishButton.OnClicked += async () =>
                {
                    Item.Status statusBefore = item.ItemStatus;
                    try
                    {
                        this.indicatorForActions.IsVisible = true;

                        // The vacation check comes before the status change, so the early return
                        // leaves the item's status as it was.
                        UserInfo user = await UserInfo.GetCurrentUserAsync();
                        if (await LandeTor.IsBoothOnVacationAsync(user.UserName))
                        {
                            await DisplayAlert("Error", "Your booth is currently on vacation", "Ok");
                            this.indicatorForActions.IsVisible = false;
                            return;
                        }

                        // As with reserving, the status is set before the listing call so the
                        // request carries ForSale, and set back if the call fails.
                        item.ItemStatus = Item.Status.ForSale;
                        await LandeTor.ListItemAsync(item);

                        this.indicatorForActions.IsVisible = false;
                        await Navigation.PopAsync();
                    }
                    catch (Exception e)
                    {
                        // This also runs when fetching the user or the vacation check throws, in
                        // which case the status was never changed.
                        item.ItemStatus = statusBefore;
                        this.indicatorForActions.IsVisible = false;
                        Common.ReportError(e);
                        DisplayException("Unable to publish this item", e);
                    }
                };
            }
            else
            {
                // Items in any other status get no reserve or publish action.
                this.reservePublishButton.IsVisible = false;
            }
        }
    }
}
