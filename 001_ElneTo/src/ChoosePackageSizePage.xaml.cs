/*
 * Lists the description of every PackageSize value except the first one. When a row is picked, it
 * turns the row's position back into a PackageSize, stores it on the DomesticShipping info given
 * to the constructor and returns to the previous page.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChoosePackageSizePage : ContentPage
    {
        private DomesticShipping shippingInfo;
        /// <summary>
        /// Holds the descriptions in enum order without the first value, so row index i stands for
        /// the enum value at position i + 1.
        /// </summary>
        private List<string> sizeDescriptions;

        public ChoosePackageSizePage(DomesticShipping info)
        {
            this.InitializeComponent();
            this.shippingInfo = info;
            NavigationPage.SetHasNavigationBar(this, false);
            this.navBar.HideProgress();
            this.navBar.HideRightButton();
            this.navBar.SetMainText("Select a package size");

            this.sizeDescriptions = new List<string>();

            Array sizes = Enum.GetValues(typeof(PackageSize));

            foreach (PackageSize size in sizes)
            {
                // Position 0 of the value array is skipped, so it never appears as a row.
                if(Array.IndexOf(sizes, size) == 0) // "Unspecified"
                {
                    continue;
                }
                else
                {
                    this.sizeDescriptions.Add(size.GetDescription());
                }
            }

            sizeList.ItemsSource = this.sizeDescriptions;
        }

        void HandleItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return; //don't do anything if we just de-selected the row.
            }

            // For example, tapping the third row gives index 2, plus 1 makes 3. The cast is
            // direct, so this needs the enum values numbered 0, 1, 2… in declaration order with no
            // gaps.
            int sizeValue = sizeDescriptions.IndexOf((string)e.SelectedItem) + 1; // + 1 so that our enum takes into account Unspecified

            this.shippingInfo.Size = (PackageSize)sizeValue;

            this.Navigation.PopAsync(); //go to the previous page.
        }
    }
}
