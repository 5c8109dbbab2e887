/*
 * A tab header view with a main label, a secondary label hidden until given text, and a highlight
 * element. Callers set the labels, then switch selection with MarkSelected or MarkUnselected.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tab : ContentView
    {
        public Tab()
        {
            InitializeComponent();
        }

        public void SetTabLabels(string main, string secondary, Color secondaryLabelColor)
        {
            mainLabel.Text = main;

            // A null or empty secondary string leaves the secondary label's visibility, text and
            // colour as they were.
            if (secondary != null && secondary.Length > 0)
            {
                secondaryLabel.IsVisible = true;
                secondaryLabel.Text = secondary;
                secondaryLabel.TextColor = secondaryLabelColor;
            }
        }

        public void SetSecondaryLabel(string label, Color color)
        {
            // An empty label hides the counter, so a count that drops to zero clears it.
            secondaryLabel.IsVisible = label != null && label.Length > 0;
            if (label == null || label.Length == 0)
                return;

            secondaryLabel.IsVisible = true;
            secondaryLabel.Text = label;
            secondaryLabel.TextColor = color;
        }

        public void MarkUnselected()
        {
            highlight.BackgroundColor = Color.White;
        }

        public void MarkSelected(Color highlightColor)
        {
            highlight.BackgroundColor = highlightColor;
            // While selected, the secondary label takes the highlight colour, and MarkUnselected
            // does not change it back.
            secondaryLabel.TextColor = highlightColor;
        }
    }
}
