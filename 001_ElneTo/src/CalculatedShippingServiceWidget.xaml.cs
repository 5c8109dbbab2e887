/*
 * Shows one shipping service as a checkbox labelled with its method, plus its costs to three
 * regions in US-dollar format, and passes tap, check and uncheck calls through to that checkbox.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalculatedShippingServiceWidget : ContentView
    {
        public ShippingService Service { get; private set; }
        public CalculatedShippingServiceWidget(ShippingService service)
        {
            InitializeComponent();
            Service = service;
            serviceCheckbox.SetText(service.Method.DisplayValue, Color.Black);
            // A fixed en-US culture keeps the format the same on every device, so a cost of 12.5
            // shows as "$12.50".
            west.Text = service.CostToWestCoast.ToString("C2", new CultureInfo("en-US"));
            midwest.Text = service.CostToMidwest.ToString("C2", new CultureInfo("en-US"));
            east.Text = service.CostToEastCoast.ToString("C2", new CultureInfo("en-US"));
        }

        /// <summary>
        /// The first handler is for toggling on, the second for toggling off.
        /// </summary>
        public void SetOnTap(Action onToggleOn, Action onToggleOff)
        {
            serviceCheckbox.SetOnTapped(onToggleOn, onToggleOff);
        }

        public bool IsChecked()
        {
            return serviceCheckbox.IsChecked();
        }
        public void Uncheck()
        {
            serviceCheckbox.Uncheck(false);
        }

        public void Check()
        {
            serviceCheckbox.Check(false);
        }
    }
}
