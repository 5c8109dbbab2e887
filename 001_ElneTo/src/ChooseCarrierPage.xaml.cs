/*
 * Shows the carrier display names in a list. When one is tapped, it stores the matching carrier on
 * the DomesticShipping info given to the constructor and returns to the previous page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseCarrierPage : ContentPage
    {
        private DomesticShipping shippingInfo;
        private string[] carriers;

        public ChooseCarrierPage(DomesticShipping info)
        {
            this.InitializeComponent();
            this.shippingInfo = info;
            NavigationPage.SetHasNavigationBar(this, false);
            this.navBar.HideProgress();
            this.navBar.HideRightButton();
            this.navBar.SetMainText("Select a carrier");

            carriers = ShippingCarrier.DisplayValues();

            carrierList.ItemsSource = carriers;
        }

        void HandleItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return; //don't do anything if we just de-selected the row.
            }

            // The tapped row's text is used as the key into ByDisplayName to get the carrier
            // value.
            this.shippingInfo.Carrier = ShippingCarrier.ByDisplayName[(string)e.SelectedItem];

            this.Navigation.PopAsync(); //go to the previous page.
        }
    }
}
