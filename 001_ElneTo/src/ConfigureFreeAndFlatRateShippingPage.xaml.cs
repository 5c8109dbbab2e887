/*
 * Lets the user set up free and flat rate domestic shipping for an item, editing the item's
 * DomesticShipping through ShippingServiceWidget objects. The constructor builds widgets from the
 * item's existing services and switches the item to flat rate pricing. Each time the page appears,
 * the widgets are placed into their containers and the checkboxes are ticked to match saved data.
 * Both the DONE button and back go through CheckUserEntriesAndReturnToMainPage, which may ask for
 * confirmation, writes the widgets' services back to the item, and then leaves the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ConfigureFreeAndFlatRateShippingPage : ContentPage
    {
        /// <summary>
        /// Edited in place: the page writes to item.DomesticShipping rather than to a copy.
        /// </summary>
        private Item item;
        /// <summary>
        /// Single widget for the free service; its cost field is hidden.
        /// </summary>
        private ShippingServiceWidget freeWidget;
        /// <summary>
        /// Kept in the same order as the widgets in flatRateContainer; its services are read at
        /// save time.
        /// </summary>
        private List<ShippingServiceWidget> flatRateWidgets;

        public ConfigureFreeAndFlatRateShippingPage (Item i)
        {
            InitializeComponent ();
            item = i;
            CreateInitialShippingServiceWidgets();

            NavigationPage.SetHasNavigationBar(this, false);

            navBar.HideProgress();
            navBar.ConfigureRightButton(async () => {await CheckUserEntriesAndReturnToMainPage();}, Common.BoothColor, "DONE");
            navBar.SetMainText("Free and flat rate shipping");
            navBar.SetOnBack(async () => {await CheckUserEntriesAndReturnToMainPage();});

            freeShipping.SetText("Offer free shipping (recommended)");
            flatRateShipping.SetText("Offer flat rate shipping");

            // The two actions show or hide anotherOptionContainer as the flat rate box is tapped.
            flatRateShipping.SetOnTapped(
                () => {anotherOptionContainer.IsVisible = true;},
                () => {anotherOptionContainer.IsVisible = false;}
            );

            addAnotherOption.OnClicked += () => {AddFlatRateDetailsWidget();};

            // Services left from calculated shipping are dropped before switching to flat rate, so
            // they are not shown or saved as flat rate options.
            if (item.DomesticShipping.PaymentType == ShippingPaymentType.Calculated)
            {
                item.DomesticShipping.PaidServices.Clear();
            }
            item.DomesticShipping.SetShippingPaymentTypeTo(ShippingPaymentType.FlatRate);
            // Rebuilds the widgets after the payment type change, replacing those created earlier
            // in the constructor.
            CreateInitialShippingServiceWidgets();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including returns from pages the widgets open, so the
            // containers are cleared and refilled each time.
            UpdateAndShowShippingServiceWidgets();
        }

        /// <summary>
        /// True if any flat rate widget has a method or a positive cost; an empty list gives false.
        /// </summary>
        private bool IsFlatRateShippingConfigured()
        {
            foreach (ShippingServiceWidget w in flatRateWidgets)
            {
                if (w.Service.Method != null)
                {
                    return true;
                }

                if (w.Service.CostToAnywhere > 0)
                {
                    return true;
                }
            }

            return false;
        }

        private async System.Threading.Tasks.Task CheckUserEntriesAndReturnToMainPage()
        {
            // Each flag means "configured but not ticked"; free shipping only counts as configured
            // once a method is chosen.
            bool flatUnchecked = !flatRateShipping.IsChecked() && IsFlatRateShippingConfigured();
            bool freeUnchecked = !freeShipping.IsChecked() && freeWidget.Service.Method != null;

            // On "Continue" the given data is cleared and the page is left; "Cancel" or dismissing
            // the sheet keeps the user here with nothing changed.
            Func<string, Action, System.Threading.Tasks.Task> warnUserDialog = async (warning, clearData) =>
            {
                if (await DisplayActionSheet(warning, null, null, "Continue", "Cancel") == "Continue")
                {
                    clearData();
                    await ReturnToItemForm();
                }
            };

            if (freeUnchecked && !flatUnchecked)
            {
                string warning = "You have configured free shipping, but did not check it. Do you wish to continue and lose your configuration?";
                await warnUserDialog(warning, () => 
                {
                    item.DomesticShipping.ClearFreeShipping();
                });
            }
            else if (!freeUnchecked && flatUnchecked)
            {
                string warning = "You have configured flat rate shipping, but did not check it. Do you wish to continue and lose your configuration?";
                await warnUserDialog(warning, () => 
                {
                    item.DomesticShipping.PaidServices.Clear();
                });
            }
            else if (freeUnchecked && flatUnchecked)
            {
                string warning = "You have configured flat rate and free shipping, but did not check them. Do you wish to continue and lose your configuration?";
                await warnUserDialog(warning, () => 
                {
                    item.DomesticShipping.PaidServices.Clear();
                    item.DomesticShipping.ClearFreeShipping();
                });
            }
            else if (flatRateShipping.IsChecked() && IsFlatRateShippingConfigured() && IsFlatRateMissingCost())
            {
                string warning = "You have forgotten to set a price for one or more of your flat rate shipping options. Do you wish to continue and lose that shipping option?";
                await warnUserDialog(warning, () =>
                {
                    SaveServicesToItem();
                });
            }
            else
            {
                // Reached when nothing needs confirming, so the widgets are saved straight away.
                SaveServicesToItem();

                await ReturnToItemForm();
            }
        }

        /// <summary>
        /// True when some widget has a method but a cost of zero or less; widgets with no method
        /// are not checked.
        /// </summary>
        private bool IsFlatRateMissingCost()
        {
            foreach (ShippingServiceWidget w in flatRateWidgets)
            {
                if (w.Service.Method != null && w.Service.CostToAnywhere <= 0)
                {
                    return true;
                }
            }
            return false;
        }

        private void SaveServicesToItem()
        {
            // A ticked free option with no chosen method is saved with ShippingMethod.Default.
            if (freeShipping.IsChecked() && freeWidget.Service.Method == null)
            {
                item.DomesticShipping.SetFreeShippingService(new ShippingService(ShippingMethod.Default));
            }
            else if (freeShipping.IsChecked())
            {
                item.DomesticShipping.SetFreeShippingService(freeWidget.Service);
            }

            if (flatRateShipping.IsChecked())
            {
                // The index counts only the services that are saved, so skipped widgets leave no
                // gaps. For example, with widgets [no method, cost 0] and [method, cost 5], the
                // second one is stored at index 0, and services stored before past the last index
                // are removed.
                int index = 0;
                foreach (ShippingServiceWidget w in flatRateWidgets)
                {
                    if (w.Service.Method != null && w.Service.CostToAnywhere > 0)
                    {
                        item.DomesticShipping.SetPaidShippingService(w.Service, index);
                        index++;
                    }
                    else if (w.Service.Method == null && w.Service.CostToAnywhere > 0)
                    {
                        // A cost with no method is kept by pairing it with ShippingMethod.Default.
                        ShippingService service = new ShippingService()
                        {
                            CostToAnywhere = w.Service.CostToAnywhere,
                            Method = ShippingMethod.Default,
                        };
                        item.DomesticShipping.SetPaidShippingService(service, index);
                        index++;
                    }
                }
                item.DomesticShipping.PaidServices?.RemoveRange(index, item.DomesticShipping.PaidServices.Count - index);
            }
        }

        private async System.Threading.Tasks.Task ReturnToItemForm()
        {
            // Removes the page just below this one and then pops, so the user lands two levels
            // back; the stack must hold at least two pages.
            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            await Navigation.PopAsync();
        }

        private void CreateInitialShippingServiceWidgets()
        {
            var flatRateDetails = item.DomesticShipping.GetFlatRateShipping();
            flatRateWidgets = new List<ShippingServiceWidget>();
            // Only the first flat rate service gets a widget here; the others are added when the
            // page appears, starting from index flatRateWidgets.Count.
            this.flatRateWidgets.Add(new ShippingServiceWidget(Navigation, flatRateDetails?.First() == null ? new ShippingService() : flatRateDetails.First()));

            var freeService = item.DomesticShipping.FreeShippingService;
            freeWidget = new ShippingServiceWidget(Navigation, freeService == null ? new ShippingService() : freeService);
            // Free shipping has no charge to the buyer, so the cost entry is hidden.
            freeWidget.HideCostToBuyer();
        }

        private void UpdateAndShowShippingServiceWidgets()
        {
            this.flatRateContainer.Children.Clear();
            freeShippingContainer.Children.Clear();

            freeShippingContainer.Children.Add(freeWidget);
            // The free box is ticked only when the item already holds a free service.
            if (item.DomesticShipping.FreeShippingService != null)
            {
                freeShipping.Check(false);
            }

            foreach (var widget in flatRateWidgets)
            {
                flatRateContainer.Children.Add(new Divider());
                flatRateContainer.Children.Add(widget);
            }

            var shippingServices = item.DomesticShipping.GetFlatRateShipping();
            if (shippingServices == null)
            {
                return;
            }

            // Adds widgets for services that have none yet; for example, with 3 saved services and
            // 1 widget, widgets are added for indices 1 and 2, and later appearances add none
            // because the counts then match.
            for (int i = this.flatRateWidgets.Count; i < shippingServices.Count; i++)
            {
                AddFlatRateDetailsWidget(shippingServices[i]);
            }

            // The flat rate box is ticked only when paid services exist and the item uses flat
            // rate pricing.
            if (item.DomesticShipping.PaidServices != null && item.DomesticShipping.PaidServices.Count() > 0 && item.DomesticShipping.PaymentType == ShippingPaymentType.FlatRate)
            {
                flatRateShipping.Check(false);
            }
        }

        /// <summary>
        /// With no service given, the widget edits a new blank ShippingService; it goes into both
        /// the container (after a divider) and flatRateWidgets so that saving sees it.
        /// </summary>
        private void AddFlatRateDetailsWidget(ShippingService service = null)
        {
            this.flatRateContainer.Children.Add(new Divider());
            var newWidget = new ShippingServiceWidget(Navigation, service == null ? new ShippingService() : service);
            this.flatRateContainer.Children.Add(newWidget);
            flatRateWidgets.Add(newWidget);
        }
    }
}
