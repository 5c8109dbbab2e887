/*
 * A view pairing a label that shows one trait value with a toggle: the constructor sets the label
 * text after InitializeComponent creates the elements, Check turns the toggle on, and IsChecked
 * reads it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TraitValueCheckbox : ContentView
    {
        public string Value {
            get {
                return traitValue.Text;
            }
        }
        public TraitValueCheckbox(string value)
        {
            InitializeComponent();
            traitValue.Text = value;
        }

        public void Check() {
            onOrOff.IsToggled = true;
        }

        public bool IsChecked() {
            return onOrOff.IsToggled;
        }
	}
}
