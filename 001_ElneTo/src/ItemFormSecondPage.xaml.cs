/*
 * Step two of a Xamarin.Forms item form edits the SKU, quantity, description and categories of the
 * Item passed to the constructor, writing changes straight into that object. SKU and description
 * are copied into the item as the user types, while quantity is parsed only when the right
 * navigation button is pressed. That button pushes ItemFormThirdPage with the same item and
 * original item, provided categories have been chosen. OnAppearing refills the widgets from the
 * item each time the page shows, so returning from ChooseCategoryPage rebuilds the category
 * buttons. The description can switch between an editor and a web view that renders it as HTML.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Linq;

namespace ElneTo
{
	public partial class ItemFormSecondPage : ContentPage
	{
		const string DescriptionPlaceholder = "Write a description of your item";
		/// <summary>
		/// item is changed in place and handed on to later pages, so they all share these edits;
		/// originalItem is only passed along.
		/// </summary>
		Item item, originalItem;
		/// <summary>
		/// The parameterless form starts with a fresh Item and no original item.
		/// </summary>
		public ItemFormSecondPage() : this(new Item(), null)
		{
		}

		public ItemFormSecondPage (Item i, Item originalItem)
		{
			item = i;
            this.originalItem = originalItem;
            InitializeComponent ();

            sku.SetBackgroundText(" ");
            sku.SetKeyboard(Keyboard.Numeric);
            sku.SetTextSize(Device.GetNamedSize(NamedSize.Small, typeof(Label)));

            quantity.SetKeyboard(Keyboard.Numeric);
            quantity.SetBackgroundText(" ");
            quantity.SetTextSize(Device.GetNamedSize(NamedSize.Small, typeof(Label)));

            NavigationPage.SetHasNavigationBar(this, false);
            this.navBar.SetCurrentStep(2);

            this.navBar.ConfigureRightButton(() => {
                int q;
                // When parsing fails, for example on empty text or "abc", TryParse leaves q at 0,
                // so the item's quantity is overwritten with 0 rather than keeping its old value.
                int.TryParse(quantity.GetText(), out q);
                item.Quantity = q;
                if (item.Specifics.HaveCategoriesBeenChosen())
                {
                    this.Navigation.PushAsync(new ItemFormThirdPage(item, originalItem));
                }
                else
                {
                    DisplayAlert("", "You must choose a category for your item before continuing", "Ok");
                }
            }, Common.BoothColor);

			// If the user clears the editor, the empty string is stored first; the placeholder set
			// later on blur is skipped, so the description stays "".
			descriptionEditor.TextChanged += delegate (object sender, TextChangedEventArgs e) {
				// The placeholder shown in an empty editor is not a description.
				if (descriptionEditor.Text != DescriptionPlaceholder)
					item.Description = descriptionEditor.Text;
			};

            sku.SetOnTextChanged((TextChangedEventArgs args) => {
                item.Sku = sku.GetText();
            });

            this.shouldRenderHtml.SetOnTapped(() => {
                this.RenderHtmlDescription();
            }, () => {
                this.ShowPlainTextDescription();
            });
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A non-null ID marks an existing item, so only then are the missing-value warnings
            // shown and the fields prefilled.
            if (this.item.ID != null) // editing
            {
                this.navBar.SetMainText("Update item");

                // A zero or negative quantity counts as missing, just like null.
                if (this.item.Quantity == null || this.item.Quantity <= 0)
                {
                    this.missingQuantity.IsVisible = true;
                }
                else
                {
                    this.missingQuantity.IsVisible = false;
                    this.quantity.SetText(this.item.Quantity.ToString());
                }

                if (this.item.Sku != null)
                {
                    this.sku.SetText(this.item.Sku);
                }
            }

            this.ConfigureCategoryWidgets();

            this.shouldRenderHtml.SetText("Display HTML");
            this.shouldRenderHtml.MoveCheckToRight();

            // Each appearance resets to the plain-text view before the editor is refilled from the
            // item.
            this.ShowPlainTextDescription();
			this.descriptionEditor.Text = this.item.Description;
        }

        private void RenderHtmlDescription()
        {
            // A null or empty description shows a fallback message instead of a blank view; any
            // other description is used as raw HTML.
            string desc = item.Description == null || item.Description.Length == 0 ? "This item has no description" : item.Description;
            HtmlWebViewSource source = new HtmlWebViewSource 
            {
                Html = desc
            };
            this.descriptionWebview.Source = source;
            this.descriptionWebview.IsVisible = true;
            this.descriptionEditor.IsVisible = false;
        }

        private void ShowPlainTextDescription()
        {
            this.descriptionEditor.IsVisible = true;
            this.descriptionWebview.IsVisible = false;
        }

        private void ConfigureCategoryWidgets()
        {
            // Clearing first keeps repeated OnAppearing calls from stacking duplicate buttons.
            this.categoryWidgets.Children.Clear();
            int size = this.item.Specifics.Categories == null ? 0 : this.item.Specifics.Categories.Count;

            // With no categories, a single unlabeled button opens ChooseCategoryPage with no
            // parent categories.
            if (this.item.Specifics.Categories == null || size == 0)
            {
                ArrowButton button = new ArrowButton();
                this.categoryWidgets.Children.Add(button);
                button.SetOnTap(() => {
                    this.Navigation.PushAsync(new ChooseCategoryPage(this.item, null));
                });

                if (this.item.ID != null) // editing
                {
                    this.missingCategory.IsVisible = true;
                }
            }
            else
            {
                this.missingCategory.IsVisible = false;
                for (int i = 0; i < size; i++)
                {
                    ArrowButton button = new ArrowButton();
                    categoryWidgets.Children.Add(button);
                    button.SetText(this.item.Specifics.GetCategoryNameAt(i), Color.Black);

                    // Grab the parent categories in closure
                    int indexForClosure = i;
                    button.SetOnTap(() => {
                        // The parents are the categories listed before the tapped one: tapping
                        // index 2 of [A, B, C] passes [A, B]. IndexOf returns the first match, so
                        // duplicate entries take their first position.
                        List<Category> parentCategories = new List<Category>(
                            this.item.Specifics.Categories.Where(
                                (Category cat) => {
                                    return this.item.Specifics.Categories.IndexOf(cat) < indexForClosure;
                                }
                            )
                        );
                        this.Navigation.PushAsync(new ChooseCategoryPage(this.item, parentCategories));
                    });
                }
            }
        }

		/// <summary>
		/// Clears the placeholder and turns the text black, so the user starts typing into an empty
		/// editor.
		/// </summary>
		void DescriptionFocused(object sender, FocusEventArgs e)
		{
			if (descriptionEditor.Text != null && descriptionEditor.Text.Equals(DescriptionPlaceholder))
			{
				descriptionEditor.Text = "";
				descriptionEditor.TextColor = Color.Black;
			}
		}

		/// <summary>
		/// An empty editor shows the gray placeholder again when it loses focus.
		/// </summary>
		void DescriptionUnfocused(object sender, FocusEventArgs e)
		{
			if (descriptionEditor.Text != null && descriptionEditor.Text.Equals(""))
			{
				descriptionEditor.Text = DescriptionPlaceholder;
				descriptionEditor.TextColor = Color.Gray;
			}
		}
	}
}
