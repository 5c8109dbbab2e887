/*
 * Lets the user edit an item's international shipping: either a flat cost or a see-description
 * mode, plus a set of destination checkboxes. The constructor fixes the payment type from
 * isFlatRate, fills the cost field and checks the boxes for destinations already on the item. Both
 * the DONE button and the back action run UpdateItem before ReturnToItemForm, so leaving the page
 * by either route writes the form back to the item. UpdateItem rebuilds the destination list by
 * mapping each checked box's label back to its enum value, so each label must equal that value's
 * GetDescription text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigureInternationalShippingPage : ContentPage
    {
        Item item;
        ShippingPaymentType paymentTypeForAll;

        public ConfigureInternationalShippingPage(Item i, bool isFlatRate)
        {
            InitializeComponent();
            item = i;

            NavigationPage.SetHasNavigationBar(this, false);
            navBar.HideProgress();
            navBar.ConfigureRightButton(() =>
            {
                UpdateItem();
                ReturnToItemForm().Forget();
            }, Common.BoothColor, "DONE");
            navBar.SetOnBack(() =>
            {
                UpdateItem();
                ReturnToItemForm().Forget();
            });

            if (isFlatRate)
            {
                cost.SetBackgroundText("$");
                cost.SetAlignment(TextAlignment.End);

                paymentTypeForAll = ShippingPaymentType.FlatRate;
                // The payment type is written to the item at once, before any edit, and written
                // again in UpdateItem.
                item.InternationalShipping.SetPaymentType(paymentTypeForAll);

                if (i.InternationalShipping.Cost != null)
                {
                    cost.SetText(i.InternationalShipping.Cost.ToString());
                }
            }
            else
            {
                // The cost field is hidden but UpdateItem still reads it, so in this mode the
                // stored cost becomes whatever the field parses to, normally 0.
                costContainer.IsVisible = false;
                paymentTypeForAll = ShippingPaymentType.SeeDescription;
                item.InternationalShipping.SetPaymentType(paymentTypeForAll);
            }

            ConfigureDestinationCheckbox(worldwide, ShippingDestination.Worldwide);
            ConfigureDestinationCheckbox(africa, ShippingDestination.Africa);
            ConfigureDestinationCheckbox(asia, ShippingDestination.Asia);
            ConfigureDestinationCheckbox(australia, ShippingDestination.Australia);
            ConfigureDestinationCheckbox(europe, ShippingDestination.Europe);
            ConfigureDestinationCheckbox(americas, ShippingDestination.NorthSouthAmerica);
            ConfigureDestinationCheckbox(canada, ShippingDestination.Canada);
            ConfigureDestinationCheckbox(germany, ShippingDestination.Germany);
            ConfigureDestinationCheckbox(japan, ShippingDestination.Japan);
            ConfigureDestinationCheckbox(mexico, ShippingDestination.Mexico);
            ConfigureDestinationCheckbox(uk, ShippingDestination.UnitedKingdom);
        }

        async System.Threading.Tasks.Task ReturnToItemForm()
        {
            // Removes the page just below this one, then pops this page, so the user goes back two
            // levels; e.g. with stack A, B, this, B is removed and A is shown. It needs at least
            // two pages on the stack.
            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            await Navigation.PopAsync();
        }

        void ConfigureDestinationCheckbox(LeftCheckbox checkbox, ShippingDestination dest)
        {
            checkbox.SetText(dest.GetDescription());
            if (item.InternationalShipping.Destinations.Contains(dest))
            {
                checkbox.Check(false);
            }
        }

        static ShippingDestination GetDestinationFromDescription(string description)
        {
            foreach (ShippingDestination d in System.Enum.GetValues(typeof(ShippingDestination)))
            {
                if (d.GetDescription() == description)
                {
                    return d;
                }
            }
            // A label that matches no description yields None, and UpdateItem adds that value as a
            // destination.
            return ShippingDestination.None;
        }

        void UpdateItem()
        {
            var service = new ShippingService();
            // A failed parse leaves costValue at 0, so an empty or non-numeric field such as "abc"
            // stores a cost of 0.
            double.TryParse(cost.GetText(), out double costValue);
            service.CostToAnywhere = costValue;

            item.InternationalShipping.Cost = costValue;
            item.InternationalShipping.SetPaymentType(paymentTypeForAll);
            item.InternationalShipping.Service = service;

            // Destinations are cleared first so that boxes the user unchecked are dropped.
            item.InternationalShipping.ClearDestinations();
            if (worldwide.IsChecked())
            {
                item.InternationalShipping.AddDestination(ShippingDestination.Worldwide);
            }
            ForEachCheckedCheckboxIn(continents, checkbox =>
            {
                item.InternationalShipping.AddDestination(GetDestinationFromDescription(checkbox.GetText()));
            });
            ForEachCheckedCheckboxIn(countries, checkbox =>
            {
                item.InternationalShipping.AddDestination(GetDestinationFromDescription(checkbox.GetText()));
            });
        }

        /// <summary>
        /// Only direct children that are LeftCheckbox are visited; nested layouts and other views
        /// are skipped.
        /// </summary>
        void ForEachCheckedCheckboxIn(StackLayout container, System.Action<LeftCheckbox> a)
        {
            foreach (View child in container.Children)
            {
                var childLC = child as LeftCheckbox;
                if (childLC != null && childLC.IsChecked())
                {
                    a(childLC);
                }
            }
        }
    }
}
