/*
 * Lets the user set one named trait of an item, choosing an input form from a control-type string,
 * an option list and the values already applied. The constructor stores these and sets up the
 * navigation bar. OnAppearing then calls ShowOptions, ShowCheckboxes or ShowEntry. Each path ends
 * by passing the chosen values as a string array to itemSpecifics.UpdateAppliedTrait under
 * traitTitle and popping the page, either from the list selection handler or from the Done button
 * these methods configure.
 */
namespace ElneTo {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System.Collections.ObjectModel;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigureTraitPage : ContentPage {
        /// <summary>
        /// Receives the chosen values; the page only writes to it and never reads from it.
        /// </summary>
        private ItemSpecifics itemSpecifics;
        
        private string traitTitle;
        
        /// <summary>
        /// OnAppearing tests this for "dropdown", "checkbox_set", "textfield" and null, and any
        /// other value gets an empty text entry.
        /// </summary>
        private string htmlControl;
        
        private ObservableCollection<string> availableOptions;
        
        /// <summary>
        /// Values already applied to the trait; they preselect checkboxes or fill the text entry.
        /// </summary>
        private string[] appliedValues;
        
        public ConfigureTraitPage(ItemSpecifics specifics, string title, string htmlControl = null, ObservableCollection<string> options = null, string[] appliedValues = null) {
            InitializeComponent();
            itemSpecifics = specifics;
            traitTitle = title;
            this.htmlControl = htmlControl;
            availableOptions = options;
            this.appliedValues = appliedValues;
            NavigationPage.SetHasNavigationBar(this, false);
            navBar.SetMainText(traitTitle);
            navBar.HideProgress();
            // A dropdown commits when an item is tapped, so it needs no Done button. Other modes
            // only get the button's text here, and its action is set later by ShowCheckboxes or
            // ShowEntry.
            if (htmlControl == "dropdown") {
                navBar.HideRightButton();
                return;
            }
            navBar.SetRightButtonText("DONE", Common.BoothColor);
        }
        
        /// <summary>
        /// Chooses the input mode on every appearance. Explicit control types win; with no control
        /// type, a non-empty option list gives a single-pick list, more than one applied value
        /// gives checkboxes, and otherwise a text entry. Appearing again re-runs ShowCheckboxes,
        /// which replaces the checkboxes shown before.
        /// </summary>
        protected override void OnAppearing() {
            base.OnAppearing();
            if (htmlControl == "dropdown" && availableOptions != null) {
                ShowOptions(availableOptions);
            } else if (htmlControl == "checkbox_set" && availableOptions != null) {
                ShowCheckboxes(availableOptions, appliedValues);
            } else if (htmlControl == "textfield") {
                // With null appliedValues the null-conditional yields null, so the entry starts
                // empty.
                ShowEntry(appliedValues?[0]);
            } else if (htmlControl == null) {
                if (availableOptions != null && availableOptions.Count > 0) {
                    ShowOptions(availableOptions);
                } else if (appliedValues != null && appliedValues.Length > 1) {
                    // The option list is null or empty here, because a non-empty one took the
                    // branch above, so every applied value becomes a checked custom checkbox.
                    ShowCheckboxes(availableOptions ?? new ObservableCollection<string>(), appliedValues);
                } else if (appliedValues != null && appliedValues.Length == 1) {
                    ShowEntry(appliedValues[0]);
                } else {
                    ShowEntry(null);
                }
            } else {
                ShowEntry(null);
            }
            // The title is lowercased before the lookup, and once shown the tip is not hidden on
            // later appearances.
            if (AvailableTrait.GoogleAttributesToHighlight.Contains(traitTitle.ToLower())) {
                googleShoppingTip.IsVisible = true;
            }
        }
        
        /// <summary>
        /// Choices are saved in HandleItemSelected, not by a Done button.
        /// </summary>
        private void ShowOptions(ObservableCollection<string> options) {
            optionsList.ItemsSource = options;
            spinner.IsVisible = false;
            navBar.HideRightButton();
        }
        
        private void ShowCheckboxes(ObservableCollection<string> options, string[] appliedValues) {
            optionsList.IsVisible = false;
            checkboxesContainer.IsVisible = true;
            // Clearing first stops a repeated OnAppearing from stacking a second set of boxes.
            checkboxesContainer.Children.Clear();
            foreach (string option in options) {
                TraitValueCheckbox checkbox = new TraitValueCheckbox(option);
                checkboxesContainer.Children.Add(checkbox);
                if (appliedValues != null && appliedValues.Contains(option)) {
                    checkbox.Check();
                }
            }
            // Applied values missing from options are appended, already checked, after the option
            // boxes. A value repeated in appliedValues gets one box per occurrence.
            if (appliedValues != null) {
                foreach (string appliedValue in appliedValues) {
                    TraitValueCheckbox customCheckbox = new TraitValueCheckbox(appliedValue);
                    if (!options.Contains(appliedValue)) {
                        customCheckbox.Check();
                        checkboxesContainer.Children.Add(customCheckbox);
                    }
                }
            }
            // Values are collected in container order, options first and custom ones after. For
            // example, options Red, Blue with applied Blue, Teal give boxes Red, Blue (checked),
            // Teal (checked), so Done saves [Blue, Teal].
            navBar.ConfigureRightButton(() => {
                List<string> selectedValues = new List<string>();
                foreach (View child in checkboxesContainer.Children) {
                    TraitValueCheckbox checkbox = child as TraitValueCheckbox;
                    if (checkbox != null && checkbox.IsChecked()) {
                        selectedValues.Add(checkbox.Value);
                    }
                }
                itemSpecifics.UpdateAppliedTrait(traitTitle, selectedValues.ToArray());
                Navigation.PopAsync();
            }, Common.BoothColor, "DONE");
            spinner.IsVisible = false;
        }
        
        private void ShowEntry(string appliedValue) {
            optionsList.IsVisible = false;
            entryContainer.IsVisible = true;
            // A known trait supplies directions, a suitable keyboard and a tip; any other trait
            // gets a generic prompt.
            AvailableTrait.KnownTrait knownTrait = AvailableTrait.GetKnownTrait(traitTitle);
            if (knownTrait != null) {
                traitDescriptionTitle.Text = knownTrait.Directions;
                traitValueEntry.Keyboard = knownTrait.PertinentKeyboard;
                tip.IsVisible = true;
                tip.Text = knownTrait.Tip;
            } else {
                traitDescriptionTitle.Text = "Enter the " + traitTitle;
            }
            if (appliedValue != null) {
                traitValueEntry.Text = appliedValue;
            }
            // Saves the entry text as it stands, even if empty, as a one-element array.
            navBar.ConfigureRightButton(() => {
                itemSpecifics.UpdateAppliedTrait(traitTitle, new string[] { traitValueEntry.Text });
                Navigation.PopAsync();
            }, Common.BoothColor, "DONE");
            spinner.IsVisible = false;
        }
        
        private void HandleItemSelected(object sender, SelectedItemChangedEventArgs e) {
            // Clearing SelectedItem after saving raises this event again with null, which this
            // check ignores.
            if (e.SelectedItem == null) {
                return;
            }
            string selectedValue = (string)e.SelectedItem;
            itemSpecifics.UpdateAppliedTrait(traitTitle, new string[] { selectedValue });
            ((ListView)sender).SelectedItem = null;
            Navigation.PopAsync();
        }
    }
}
