/*
 * Wraps a XAML divider view whose background colour callers can change through SetColor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Divider : ContentView
    {
        public Divider()
        {
            InitializeComponent();
        }

        public void SetColor(Color c)
        {
            divider.BackgroundColor = c;
        }
    }
}
