/*
 * Shows three international shipping choices for the given item and acts on the one the user taps.
 * The first choice calls ClearDestinations on the item and pops back to the previous page. The
 * other two push ConfigureInternationalShippingPage with the same item and a true or false flag.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseInternationalPaymentType : ContentPage {
        private Item item;
        private string[] PaymentTypes = new string[]{
            "Don't ship outside the US",
            "Ship to selected countries for a flat rate",
            "Ship to selected countries and include shipping details in the item description"
        };
        public ChooseInternationalPaymentType(Item i) {
            InitializeComponent();

            item = i;

            NavigationPage.SetHasNavigationBar(this, false);
            navBar.HideProgress();
            navBar.HideRightButton();
            navBar.SetMainText("Ship outside the US");

            paymentTypeList.ItemsSource = PaymentTypes;
        }

        private void HandleItemSelected(object sender, SelectedItemChangedEventArgs e) {
            // Setting SelectedItem back to null at the end raises this handler again with a null
            // item, and this return ignores that second call.
            if (e.SelectedItem == null) return;

            var selected = e.SelectedItem as string;

            // Matching is by the row's string, so the text in PaymentTypes decides the action;
            // index 0 drops any destinations set before, index 1 means flat rate (true), index 2
            // means details in description (false).
            if (selected == PaymentTypes[0]) {
                item.InternationalShipping.ClearDestinations();
                Navigation.PopAsync();
            } else if (selected == PaymentTypes[1]) {
                Navigation.PushAsync(new ConfigureInternationalShippingPage(item, true));
            } else if (selected == PaymentTypes[2]) {
                Navigation.PushAsync(new ConfigureInternationalShippingPage(item, false));
            }

            // Clearing the selection lets the same row be tapped again on return, since tapping an
            // already selected row raises no SelectedItemChanged.
            if (sender is ListView listView) {
                listView.SelectedItem = null;
            }
        }
    }
}
