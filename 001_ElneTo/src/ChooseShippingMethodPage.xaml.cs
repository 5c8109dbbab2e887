/*
 * Builds a page of tappable buttons for every flat shipping method, each group under a header row
 * set between dividers. Tapping a button hands that method to the widget passed in and pops back,
 * so the caller reads the choice from the widget rather than from this page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseShippingMethodPage : ContentPage
    {
        public ChooseShippingMethodPage(ShippingServiceWidget widget)
        {
            this.InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);

			navBar.HideProgress();
			navBar.HideRightButton();
			navBar.SetMainText("Choose shipping method");

			//Show shipping methods
			foreach (var group in ShippingMethod.FlatShippingMethodGroups) {
				methodsContainer.Children.Add(new Divider());
				methodsContainer.Children.Add(new StackLayout {
					Padding = new Thickness(10, 5),
					Children = {
						new Label {
							Text = group.Name,
							FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
						}
					}
				});
				methodsContainer.Children.Add(new Divider());
				foreach (var ship in group.ShippingMethods)
				{
					var shippingMethodButton = new BasicButton
					{
						Padding = 10,
						Text = ship.DisplayValue,
						TextAlign = TextAlignment.Start,
						FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
						TextColor = Color.Gray,
						BackgroundColor = Color.White,
						HorizontalOptions = LayoutOptions.FillAndExpand
					};
					// Each foreach iteration has its own ship variable, so every handler passes
					// the method shown on its own button.
					shippingMethodButton.OnClicked += delegate {
						widget.SetMethod(ship);
						Navigation.PopAsync();
					};
					// The left padding indents method buttons under their group header.
					methodsContainer.Children.Add(new StackLayout {
						Padding = new Thickness(15, 0, 0, 0),
						HorizontalOptions = LayoutOptions.StartAndExpand,
						Children = { shippingMethodButton }
					});
				}
			}
        }
    }
}
