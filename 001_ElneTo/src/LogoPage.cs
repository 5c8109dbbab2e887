using Xamarin.Forms;

namespace ElneTo
{
    /// <summary>
    /// The full-page splash with the Log In button, shown while no user is logged in.
    /// </summary>
    public class LogoPage : BaseContentPage
    {
        protected override bool CanRefresh => false;

        public LogoPage()
        {
            // A logout deletes the Authentication instance before this page is made, and the
            // Log In button needs one.
            Authentication.CreateInstance();
            NavigationPage.SetHasNavigationBar(this, false);
            Content = new LogoLayout(this);
        }
    }
}
