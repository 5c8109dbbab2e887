/*
 * A view holding one label, whose text and color are set together, and whose own visibility is
 * switched to show or hide the warning.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MissingDataWarning : ContentView
    {
        public MissingDataWarning()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting the message does not change visibility; ShowWarning must still be called.
        /// </summary>
        public void SetMessage(string message, Color color)
        {
            missingDataLabel.Text = message;
            missingDataLabel.TextColor = color;
        }

        public void ShowWarning()
        {
            IsVisible = true;
        }

        public void HideWarning()
        {
            IsVisible = false;
        }
    }
}
