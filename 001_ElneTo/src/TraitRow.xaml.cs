/*
 * Builds one row view showing a trait title, a chosen value with a check mark and a divider, plus
 * a highlight container for titles whose lowercased form is in
 * AvailableTrait.GoogleAttributesToHighlight. A label subclass that always uses a fixed font
 * family is defined alongside.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TraitRow : ContentView
    {
        public TraitRow(string traitTitle)
        {
            this.InitializeComponent();
            
            traitName.Text = traitTitle;

            // The lookup uses the lowercased title, and a null title throws here.
            if (AvailableTrait.GoogleAttributesToHighlight.Contains(traitTitle.ToLower()))
            {
                googleHighlightContainer.IsVisible = true;
            }
        }

        public void SetChosenValue(string value)
        {
            this.chosenValue.Text = value;
            // Setting a value always shows the check, and HideCheck reverses only the check.
            check.IsVisible = true;
        }
    
    	public void ExtendDividers(double amount)
    	{
    		// Negative horizontal padding widens the divider, so an amount of 10 pulls it 10 units
    		// past each side.
    		this.divider.Padding = new Thickness(-amount,0, -amount, 0);
    	}

        public void HideDivider()
        {
            this.divider.IsVisible = false;
        }

        public void HideCheck()
        {
            check.IsVisible = false;
        }
    }

    public class FontAwesomeIcon : Label
    {
        public const string Typeface = "FontAwesome5ProRegular";
        public FontAwesomeIcon()
        {
            FontFamily = Typeface;
        }
    }
}
