// Stand-in for the Rg.Plugins.Popup plugin, which the package registry does not serve: only what
// the app calls, with popups shown and taken away through Xamarin.Forms' own modal navigation.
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
    public static class NavigationExtensions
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
