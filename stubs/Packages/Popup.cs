// Stand-in for Rg.Plugins.Popup: a popup page is shown over the current page as a modal page and
// popped again.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            return navigation.PushModalAsync(page, animate);
        }

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true)
        {
            return navigation.PopModalAsync(animate);
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    // RenveTec.cs imports this namespace; no member of it is called.
    public static class PopupNavigation
    {
    }
}
