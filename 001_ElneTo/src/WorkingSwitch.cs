using Xamarin.Forms;

namespace ElneTo
{
    /// <summary>
    /// A switch whose platform renderer reports each native toggle through ToggleSwitch.
    /// </summary>
    public class WorkingSwitch : Switch
    {
        public void ToggleSwitch(object sender, ToggledEventArgs e)
        {
            IsToggled = e.Value;
        }
    }
}
