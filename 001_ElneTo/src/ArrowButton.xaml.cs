/*
 * A content view showing a text label and an arrow; callers set or read the label's text color,
 * hide the arrow or swap its glyph, and attach tap actions to its container.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArrowButton : ContentView
    {
        public ArrowButton()
        {
            // Creates the XAML-named elements that every other method uses.
            InitializeComponent();
        }
        
        public void SetText(String text, Color newColor)
        {
            // With null text, the color is left unchanged too.
            if (text == null)
            {
                return;
            }
            
            textLabel.Text = text; 
            textLabel.TextColor = newColor;
        }


        public Color GetTextColor()
        {
            return textLabel.TextColor;
        }


        public void HideArrow()
        {
            this.arrow.IsVisible = false;            
        }


        public void SetOnTap(Action a)
        {
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (sender, e) =>
            {
                a();
            };
            // Each call adds another recognizer, so two calls run both actions on one tap.
            dropDownButtonContainer.GestureRecognizers.Add(tapGesture);
        }
        public void SetArrowDown()
        {
            this.arrowLabel.Text = "\u25BC";
        }
    }
}
