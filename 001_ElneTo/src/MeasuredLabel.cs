using Xamarin.Forms;

namespace ElneTo
{
    /// <summary>
    /// A label whose platform renderer stores the width of its text, in dp, in ActualWidth.
    /// </summary>
    public class MeasuredLabel : Label
    {
        public double ActualWidth { get; set; }
    }
}
