/*
 * Lets the user set up calculated domestic shipping for an item by editing the item's own
 * DomesticShipping object directly. The package-size and carrier pages get that same object, and
 * OnAppearing redraws the page from it when the user comes back. The weight fields write to it on
 * every keystroke. Calculate checks the inputs, fetches the services on offer and lists them as
 * checkable widgets. Back or DONE copies the checked services into the model and then leaves two
 * pages at once.
 */
namespace ElneTo {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System;
    using System.Threading.Tasks;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigureCalculatedShippingPage : ContentPage {
        
        private DomesticShipping shippingInfo;
        
        private Item item;

        
        
        public ConfigureCalculatedShippingPage(Item item) {
            this.InitializeComponent();
            this.item = item;
            this.shippingInfo = item.DomesticShipping;
            // Switching a different payment type to Calculated also empties PaidServices, so
            // services chosen under the old type are not carried over.
            if (shippingInfo.PaymentType != ShippingPaymentType.Calculated) {
                shippingInfo.SetShippingPaymentTypeTo(ShippingPaymentType.Calculated);
                shippingInfo.PaidServices.Clear();
            }
            NavigationPage.SetHasNavigationBar(this, false);
            navBar.HideProgress();
            navBar.HideRightButton();
            navBar.SetMainText("Calculated shipping");
            buyerPaysCheckbox.SetText("Let the buyer pay the label cost");
            this.SetUpWeightEntries();
            // The chooser pages change shippingInfo in place and return nothing; OnAppearing picks
            // up their changes.
            packageSizeButton.SetOnTap(()=>
            {
                Navigation.PushAsync(new ChoosePackageSizePage(shippingInfo));
            }
            );
            carrierButton.SetOnTap(()=>
            {
                Navigation.PushAsync(new ChooseCarrierPage(shippingInfo));
            }
            );
            // Back and DONE do the same thing, so leaving either way keeps the checked services.
            navBar.SetOnBack(()=>
            {
                this.SaveChoicesToModel();
                this.ReturnToItemForm().Forget();
            }
            );
            navBar.ConfigureRightButton(()=>
            {
                this.SaveChoicesToModel();
                this.ReturnToItemForm().Forget();
            }
            , Common.BoothColor, "DONE");
            // The checks run in order: all fields filled, then the 70-pound limit for USPS or
            // Fedex only, and only then the network request.
            calculate.OnClicked += delegate {
                if (IsConfigComplete()) {
                    if (shippingInfo.Carrier == ShippingCarrier.USPS || shippingInfo.Carrier == ShippingCarrier.Fedex) {
                        if (IsWeightOver(70)) {
                            DisplayAlert("Weight Limit", "USPS and Fedex have a weight limit of 70 pounds", "Ok");
                            return;
                        }
                    }
                    this.RequestShippingMethods().Forget();
                }
                else {
                    DisplayAlert("Incomplete information", "Please fill in all the information before calculating", "Ok");
                }
            }
            ;
        }

        /// <summary>
        /// Ounces are turned into fractional pounds before comparing. For example, 69 lb 20 oz
        /// gives 69 + 1.25 = 70.25, which is over a limit of 70.
        /// </summary>
        private bool IsWeightOver(int limit) {
            return shippingInfo.Pounds + (shippingInfo.Ounces / 16) > limit;
        }
        
        protected override void OnAppearing() {
            base.OnAppearing();
            UpdateUIToMatchShippingInfo();
        }

        /// <summary>
        /// Removes the page below this one and then pops this one, going back two levels. The
        /// navigation stack must hold at least two pages.
        /// </summary>
        private async Task ReturnToItemForm() {
            Navigation.RemovePage(this.Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            await Navigation.PopAsync();
        }

        /// <summary>
        /// The old services are cleared only when service widgets exist. If Calculate was never
        /// run, or it failed and left the list empty, the saved services stay as they were.
        /// </summary>
        private void SaveChoicesToModel() {
            if (shippingInfo.PaidServices != null && serviceOptions.Children.Count > 0) {
                shippingInfo.PaidServices.Clear();
            }
            this.ForEachShippingServiceWidget(widget =>
            {
                if (widget.IsChecked()) {
                    shippingInfo.SetPaidShippingService(widget.Service, -1);
                }
            });
        }

        private void ForEachShippingServiceWidget(Action<CalculatedShippingServiceWidget> action) {
            foreach (var child in serviceOptions.Children) {
                var widget = child as CalculatedShippingServiceWidget;
                if (widget != null) {
                    action(widget);
                }
            }
        }

        private void SetUpWeightEntries() {
            ounces.SetBackgroundText("oz");
            pounds.SetBackgroundText("lbs");
            ounces.SetKeyboard(Keyboard.Numeric);
            pounds.SetKeyboard(Keyboard.Numeric);
            // If the text does not parse, TryParse sets value to 0, so an empty or invalid field
            // stores 0 in the model.
            pounds.SetOnTextChanged(e => { double value; double.TryParse(e.NewTextValue, out value); shippingInfo.Pounds = value; });
            ounces.SetOnTextChanged(e => { double value; double.TryParse(e.NewTextValue, out value); shippingInfo.Ounces = value; });
        }

        private void UpdateUIToMatchShippingInfo() {
            packageSizeButton.SetText(shippingInfo.Size.GetDescription(), shippingInfo.Size == PackageSize.Unspecified? Color.Gray: Color.Black);
            if (shippingInfo.Carrier == null) {
                carrierButton.SetText("Select a carrier", Color.Gray);
            }
            else {
                carrierButton.SetText(shippingInfo.Carrier.DisplayValue, Color.Black);
            }
            if (shippingInfo.ShouldBuyerPayShipping) {
                buyerPaysCheckbox.Check(false);
            }
            // A weight of zero leaves the field empty instead of showing "0".
            if (shippingInfo.Pounds > 0) {
                pounds.SetText(shippingInfo.Pounds.ToString());
            }
            if (shippingInfo.Ounces > 0) {
                ounces.SetText(shippingInfo.Ounces.ToString());
            }
        }
        
        /// <summary>
        /// Needs a package size, a carrier and a positive weight in at least one unit. For example,
        /// 0 lb 8 oz is complete, but 0 lb 0 oz is not.
        /// </summary>
        private bool IsConfigComplete() {
            if (shippingInfo.Size == PackageSize.Unspecified) {
                return false;
            }
            if (shippingInfo.Carrier == null) {
                return false;
            }
            if (shippingInfo.Pounds <= 0 && shippingInfo.Ounces <= 0) {
                return false;
            }
            return true;
        }

        private async Task RequestShippingMethods() {
            this.ShowProgressIndicator();
            // The most specific (last) category goes to the service. If Specifics is null, the ?.
            // makes the whole argument null.
            var options = await ShippingService.GetCalculatedShippingServicesAsync(shippingInfo, item.Specifics?.Categories[item.Specifics.Categories.Count - 1].ToString());
            if (options == null) {
                this.HideProgressIndicator(true);
                await DisplayAlert("Error", "Sorry, we are unable to calculate shipping for " 
                                + shippingInfo.Carrier.DisplayValue + " at this time. You might have more success with a different carrier.", "Ok");
            }
            else {
                this.HideProgressIndicator(false);
                foreach (var service in options) {
                    var widget = new CalculatedShippingServiceWidget(service);
                    // The count is taken after the tap has changed the state. If a fourth box is
                    // checked, that widget is unchecked again, so at most three services can be
                    // chosen.
                    widget.SetOnTap(() =>
                    {
                        int numChecked = 0;
                        ForEachShippingServiceWidget(control=>
                        {
                            if (control.IsChecked()) {
                                numChecked++;
                            }
                        });
                        if (numChecked > 3) {
                            widget.Uncheck();
                        }
                    }, () =>
                    {
                    });
                    serviceOptions.Children.Add(widget);
                    // Services already saved in the model start checked, so earlier choices show
                    // again after recalculating.
                    if (shippingInfo.IsServicePresent(service.ServiceCode)) {
                        widget.Check();
                    }
                }
            }
        }

        private void ShowProgressIndicator() {
            prompt.IsVisible = false;
            serviceOptions.IsVisible = false;
            // Clears the old widgets so that a new request never adds to the previous list.
            serviceOptions.Children.Clear();
            progressIndicator.IsVisible = true;
            spinner.IsRunning = true;
        }

        /// <summary>
        /// True is used after a failure and shows the prompt in place of the list. False shows the
        /// newly filled service list.
        /// </summary>
        private void HideProgressIndicator(bool shouldShowPrompt) {
            progressIndicator.IsVisible = false;
            spinner.IsRunning = false;
            if (shouldShowPrompt) {
                prompt.IsVisible = true;
                serviceOptions.IsVisible = false;
            }
            else {
                prompt.IsVisible = false;
                serviceOptions.IsVisible = true;
            }
        }
    }
}
