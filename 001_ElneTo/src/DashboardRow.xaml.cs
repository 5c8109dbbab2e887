/*
 * Dashboard row view: Configure sets the title, subtitle and icon and applies the shared dark and
 * light text colours, and UpdateSubtitle later changes only the subtitle text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardRow : ContentView
    {
        public DashboardRow()
        {
            InitializeComponent();
        }

        public void Configure(string title, string subtitle, string iconPath)
        {
            this.title.Text = title;
            this.title.TextColor = Common.DarkTextColor;
            this.subtitle.TextColor = Common.LightTextColor;
            this.subtitle.Text = subtitle;

			this.icon.Source = iconPath;
		}

        public void UpdateSubtitle(string updatedSubtitle)
        {
            this.subtitle.Text = updatedSubtitle;
        }
    }
}
