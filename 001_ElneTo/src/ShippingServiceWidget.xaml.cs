/*
 * Builds an editor row for one ShippingService: a button that opens a page for picking the
 * shipping method, and a cost field for the price to anywhere. An existing service prefills both
 * fields. Otherwise a new one is created and the button shows a gray prompt. SetMethod records a
 * chosen method on the service and on the button label, and Service hands the object back.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShippingServiceWidget : ContentView
    {
        INavigation navigation;
        ShippingService service;

        public ShippingServiceWidget(INavigation nav, ShippingService service)
        {
            InitializeComponent();

            // With no service, a new one holds what the seller picks and types here.
            this.service = service ?? new ShippingService();

            cost.SetAlignment(TextAlignment.End);
            cost.SetBackgroundText("$");
            navigation = nav;
            if (service != null)
            {
                SetMethod(service.Method);
                if (service.CostToAnywhere > 0.0)
                {
                    // A cost of 5 appears as "5.00". A zero or negative cost leaves the "$" hint.
                    cost.SetBackgroundText(service.CostToAnywhere.ToString("N2"));
                }
            } else
            {
                shippingMethodButton.SetText("Select a shipping method", Color.Gray);
            }

            shippingMethodButton.SetOnTap(() => 
            {
                navigation.PushAsync(new ChooseShippingMethodPage(this));
            });

            cost.SetOnTextChanged((e) => 
            {
                try
                {
                    // Text that fails to parse, such as an empty field, is swallowed and leaves
                    // the stored cost unchanged.
                    service.CostToAnywhere = Double.Parse(e.NewTextValue);
                }
                catch { }
            });
        }

        public void SetMethod(ShippingMethod method)
        {
            // A null method is ignored, so the current label and service method stay as they are.
            if (method == null)
                return;

            shippingMethodButton.SetText(method.DisplayValue, Color.Black);
            service.Method = method;
        }

        public ShippingService Service
        {
            get { return service; }
        }

        public void HideCostToBuyer()
        {
            costToBuyerContainer.IsVisible = false;
        }
    }
}
