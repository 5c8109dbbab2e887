/*
 * Lets the user drill down a category tree one level at a time and saves the chosen path on the
 * item. currChosenCategories is the path so far, and the CategoryId of its last entry picks which
 * children ShowCategories loads. Selecting a row adds to the path and reloads. Back removes the
 * last entry or leaves the page. Reaching a category with no children, or tapping DONE, writes the
 * whole path into item.Specifics and pops the page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ChooseCategoryPage : BaseContentPage
    {
        List<Category> currCategoryOptions; //Always holds the options of the leaf node
        List<Category> currChosenCategories; //Represents the categories we have 'chosen' so far

        Item item;
        /// <summary>
        /// The starting list is stored by reference, so adding and removing entries here also
        /// changes the caller's list.
        /// </summary>
        public ChooseCategoryPage(Item i, List<Category> categoriesToStartWith)
        {
            item = i;
            InitializeComponent();
            if (categoriesToStartWith != null)
            {
                currChosenCategories = categoriesToStartWith;
            }
            else
            {
                currChosenCategories = new List<Category>();
            }

            NavigationPage.SetHasNavigationBar(this, false);
            navBar.HideProgress();

            // With path [A, B], back leaves [A] and reloads A's children; with an empty path it
            // pops this page.
            navBar.SetOnBack(() =>
            {
                //If it's the main page, and we go back, pop to parent page
                if (currChosenCategories.Count > 0)
                {
                    currChosenCategories.RemoveAt(currChosenCategories.Count - 1);
                    ShowSpinner();
                    ShowCategories().Forget();
                    return;
                }
                Navigation.PopAsync();
            });
            // Only the text is set here; the tap action is set in ShowCategories once a level with
            // options has loaded.
            navBar.SetRightButtonText(" DONE ", Common.BoothColor);
            UpdateMainText();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ShowCategories().Forget();
        }

        void ShowSpinner()
        {
            spinner.IsVisible = true;
            categoriesList.IsVisible = false;
        }

        void HideSpinner()
        {
            spinner.IsVisible = false;
            categoriesList.IsVisible = true;
        }

        void HandleItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Resetting SelectedItem below raises this event again with null, which this check
            // ignores.
            if (e.SelectedItem == null)
                return;
            var category = (Category)e.SelectedItem;
            currChosenCategories.Add(category);
            ((ListView)sender).SelectedItem = null;
            ShowCategories().Forget();
        }

        void UpdateMainText()
        {
            if (currChosenCategories.Count == 0)
            {
                navBar.SetMainText("Choose a category");
            }
            else
            {
                navBar.SetMainText("Choose a Subcategory");
            }
        }

        async Task ShowCategories()
        {
            ShowSpinner();
            // An empty path gives parent id 0, which is used to load the top level.
            var parentId = currChosenCategories.LastOrDefault()?.CategoryId ?? 0L;
            try
            {
                currCategoryOptions = await Category.GetCategoriesForParentAsync(parentId);
            }
            catch (System.Exception ex)
            {
                // On failure the page closes and the item's categories are left as they were.
                DisplayException("Unable to get categories", ex);
                Common.ReportError(ex);
				await Navigation.PopAsync();
				return;
            }

            if (currCategoryOptions.Count > 0)
            {
                // DONE saves the current path even when the last chosen category still has
                // children.
                navBar.ConfigureRightButton(async () =>
                {
					item.Specifics.RemoveAllCategories();
					foreach (var cat in currChosenCategories)
					{
						item.Specifics.AddCategory(cat);
					}
					await Navigation.PopAsync();
                }, Common.BoothColor, " DONE ");
                UpdateMainText();
                categoriesList.ItemsSource = currCategoryOptions;
                HideSpinner();
            }
            else
            {
				//We have reached the base of the Tree, so store our final values in the Item itself
				item.Specifics.RemoveAllCategories();
				foreach (var cat in currChosenCategories)
				{
					item.Specifics.AddCategory(cat);
				}
				await Navigation.PopAsync();
            }
        }
    }
}
