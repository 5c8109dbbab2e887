using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemFormThirdPage : ContentPage
    {
        Item item;
        Item originalItem;
        

        public ItemFormThirdPage(Item i, Item originalItem)
        {
            this.item = i;
            this.originalItem = originalItem;
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            navBar.SetCurrentStep(3);
            navBar.ConfigureRightButton(async () => await Navigation.PushAsync(new ItemFormFourthPage(item, originalItem)), Common.BoothColor, null);

            // A null ID is taken as a new item; any ID means the form edits an existing one.
            if (item.ID != null)
            {
                navBar.SetMainText("Update item");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing cannot await, so the load runs without waiting and returns at once.
            ShowTraitsAsync().Forget();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Rows are rebuilt on every appearance, so clearing them here keeps rows from doubling
            // after returning from ConfigureTraitPage, and the rebuild shows values changed there.
            traitsContainer.Children.Clear();
            // Restore the spinner so a rebuild shows loading until ShowTraitsAsync hides it again.
            spinner.IsVisible = true;
        }

        private async Task ShowTraitsAsync()
        {
            // sometimes there is a delay in retrieving categories;
            // and if they user goes back and forth to this page too soon, i.e. before the categories
            // are fetched, the page will crash because `item.Specifics.AvailableTraits` will be null
            // so we check here again.
            if (item.Specifics.AvailableTraits == null)
            {
                await AvailableTrait.RequestAndSetTraitsAsync(item, AskToGoBackToCategories);
            }

            // A load that ended after the page was left and shown again may have added rows
            // already, so they are cleared before this one adds them.
            traitsContainer.Children.Clear();
            foreach (var trait in item.Specifics.AvailableTraits)
            {
                var  traitRow = new TraitRow(trait.Name);
                traitsContainer.Children.Add(traitRow);

                // if there are any chosen values for this trait, set them
                var chosenValue = item.Specifics.GetAppliedTraitValuesAsStr(trait.Name);
                if (chosenValue != null)
                {
                    traitRow.SetChosenValue(chosenValue);
                }

                // create tap gesture to go to the page to configure this trait
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += async (s, e) =>
                {
                    // The current value is read when the row is tapped, not when it is built, so
                    // edits made since the page appeared are used.
                    await this.Navigation.PushAsync(new ConfigureTraitPage(this.item.Specifics, trait.Name, trait.HtmlControl, trait.Options, item.Specifics.GetTraitValue(trait.Name)));
                };

                traitRow.GestureRecognizers.Add(tapGestureRecognizer);
            }

            // Add user defined traits as well;
            if(item.Specifics.AppliedTraits != null)
            {
                foreach(var appliedTrait in item.Specifics.AppliedTraits)
                {
                    // it's possible that the pre-existing applied traits are available traits as well
                    // if that is the case, we don't have to account for them as user-defined traits
                    // because the above for-loop covers them.
                    // additionally, the user might not be done choosing their trait value
                    bool isAlreadyAdded = false;
                    // Names are matched exactly and case-sensitively, so only an identical name
                    // hides the user-defined row.
                    foreach (var availableTrait in item.Specifics.AvailableTraits)
                    {
                        if(availableTrait.Name == appliedTrait.Name)
                        {
                            isAlreadyAdded = true;
                        }
                    }

                    if (!isAlreadyAdded)
                    {
                        // display trait on the page
                        TraitRow traitRow = new TraitRow(appliedTrait.Name);
                        traitRow.SetChosenValue(item.Specifics.GetAppliedTraitValuesAsStr(appliedTrait.Name));
                        traitsContainer.Children.Add(traitRow);

                        // allow user to tap on the trait and configure it again
                        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                        tapGestureRecognizer.Tapped += async (s, e) =>
                        {
                            // User-defined traits have no control type or option list, so only the
                            // name and current value are passed.
                            await Navigation.PushAsync(new ConfigureTraitPage(this.item.Specifics, appliedTrait.Name, null, null, appliedTrait.Value));
                        };

                        traitRow.GestureRecognizers.Add(tapGestureRecognizer);
                    }
                }
            }
            

            // The spinner is hidden only after both loops have added their rows.
            spinner.IsVisible = false;
        }

        /// <summary>
        /// async void because it is passed as a callback and no caller awaits it.
        /// </summary>
        async void AskToGoBackToCategories(string msg)
        {
            var choice = await DisplayActionSheet(msg, "Go back to categories", "Skip this step");


            // The sheet's cancel button is "Go back to categories" and its destructive one is
            // "Skip this step". A dismissed sheet gives null, which goes back like cancel.
            if (choice != null && choice.Contains("Skip"))
            {
                await Navigation.PushAsync(new ItemFormFourthPage(item, originalItem));
            }
            else
            {
                await Navigation.PopAsync();
            }
        }
    }
}
