/*
 * Lets the user pick how domestic shipping is paid for an item, listing three payment-type display
 * strings and matching a tapped row back by string comparison. Flat rate and calculated choices
 * push a configuration page given the same item, while see-description is set on the item directly
 * and the page is popped.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseDomesticPaymentType : ContentPage
    {
		static string[] PaymentTypes = {
			ShippingPaymentType.FlatRate.DisplayValue,
			ShippingPaymentType.Calculated.DisplayValue,
			ShippingPaymentType.SeeDescription.DisplayValue
		};

		Item item;

		public ChooseDomesticPaymentType (Item item)
		{
			this.InitializeComponent();
			this.item = item;
			NavigationPage.SetHasNavigationBar(this, false);

			navBar.HideProgress();
			navBar.HideRightButton();
			navBar.SetMainText("Shipping in the US");

			paymentTypeList.ItemsSource = PaymentTypes;
		}

		void HandleItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem == null) {
				return;
			}
			var selectedItem = (string)e.SelectedItem;

			if (selectedItem == ShippingPaymentType.FlatRate.DisplayValue) {
				Navigation.PushAsync (new ConfigureFreeAndFlatRateShippingPage (item));
			} else if (selectedItem == ShippingPaymentType.Calculated.DisplayValue) {
				Navigation.PushAsync (new ConfigureCalculatedShippingPage (item));
			} else if (selectedItem == ShippingPaymentType.SeeDescription.DisplayValue) {
				item.DomesticShipping.SetShippingPaymentTypeTo (ShippingPaymentType.SeeDescription);
				Navigation.PopAsync ();
			}
			//Deselect
			var list = (ListView)sender;
			// Clearing the selection lets the same row be tapped again; it re-raises this handler
			// with null, which the check at the top ignores.
			list.SelectedItem = null;
		}
	}
}
