using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace SolriLia.Apps.ContentPages
{
    /// <summary>
    /// Popup with a help text for a field of the login screen.
    /// </summary>
    public class HelpPage : PopupPage
    {
        public HelpPage(string title, string text)
        {
            var btnClose = new Button { StyleId = "BtnClose", Text = Texts.Close };
            btnClose.Clicked += async (sender, e) => await Navigation.PopPopupAsync();

            Content = new StackLayout
            {
                Padding = 20,
                Children = { new Label { Text = title, FontAttributes = FontAttributes.Bold }, new Label { Text = text }, btnClose }
            };
        }
    }
}
