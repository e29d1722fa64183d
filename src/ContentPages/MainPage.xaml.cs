/*
 * Shows a handbook's web content in a web viewer and keeps navigation, login state and the stored
 * handbook in step with what the viewer loads. The constructor points the viewer at the handbook's
 * URL and hooks two events: Navigating hands non-internal links to the device, and Navigated runs
 * MainWebViewNavigated. After each load that method updates LoginState from the URL and reads the
 * page body to choose among preparing the login page, deleting the handbook after a failed login,
 * showing a network error, or refreshing the stored handbook name. The buttons and the handbook
 * picker change the viewer's source or history, or open LoginPage modally.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SolriLia.Apps.Domain;
using SolriLia.Apps.Login;
using SolriLia.Apps.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriLia.Apps.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage
    {
        public MainPage(Handbook handbook)
        {
            InitializeComponent();
            MainWebViewer.Source = UrlHandler.GetHandbookUrl(handbook);

            // Navigating fires before a page loads, so setting Cancel stops external links from
            // opening inside the viewer and leaves them to the device.
            MainWebViewer.Navigating += (sender, e) =>
            {
                // Handle offsite hyperlinks
                var hyperlink = new Uri(e.Url);
                if (!UrlHandler.IsInternalUrl(hyperlink))
                {
                    Device.OpenUri(hyperlink);
                    e.Cancel = true;
                }
                else
                {
                    UrlHandler.CurrentUrl = hyperlink.ToString();
                }
            };

            MainWebViewer.Navigated += async (sender, e) =>
            {
                await MainWebViewNavigated(e.Url);
            };

            MainWebViewer.BindingContext = this;

            HandbookPicker.OnHandbookSelected += HandbookPickerOnOnHandbookSelected;

            LoginState = new LoginState();
        }

        LoginState LoginState { get; set; }

        /// <summary>
        /// Writes only when the page title yields a non-empty name that differs from the stored
        /// one. For example, a title of "Manual - Digitale håndbøker" stores "Manual".
        /// </summary>
        async Task UpdateHandbookNameIfNecessary(Handbook handbook)
        {
            string name = await GetHandbookNameFromWebPageTitle();

            if (!string.IsNullOrEmpty(name))
            {
                if (handbook.Name != name)
                {
                    handbook.Name = name;
                    HandbooksService.UpdateHandbook(handbook.Id, handbook);
                }
            }
        }

        public async Task MainWebViewNavigated(string url)
        {
            // Any exception thrown below is caught and ignored, so the remaining steps for this
            // load do not run.
            try
            {
                // The current handbook is read from the service rather than from the constructor
                // argument, so a handbook chosen later in the picker is used.
                Handbook handbook = HandbooksService.GetCurrentHandbook();

                // This method is async void and is not awaited, so its script runs while the steps
                // below continue.
                RemoveDownloadAttributeFromATags(MainWebViewer);

                LoginState.SetState(new Uri(url));
                // The activity indicator is hidden only once the URL shows a logged-in state.
                if (LoginState.LoginStatus == LoginStatus.LoggedIn)
                {
                    StkActivity.IsVisible = false;
                }

                // Error pages are recognised by text in the page body, not by a status code.
                if (await IsOnAndroidErrorPage())
                {
                    // Hvis vi er på feil side og skal logge inn
                    if (LoginState.IsPrepareForLogin)
                    {
                        WebViewLoginService.PrepareWebLoginPage(MainWebViewer, handbook);
                    }
                    else if (LoginState.IsLogindDidFail)
                    {
                        // The order is: log out, delete the stored handbook, then show LoginPage
                        // in LoginFailed mode, still passing the deleted handbook object.
                        WebViewLoginService.LogoutCurrentUser();

                        HandbooksService.DeleteHandbook(handbook.Id);
                        await Navigation.PushModalAsync(new LoginPage(LoginPageMode.LoginFailed, handbook));
                    }
                    else
                    {
                        // Display network error
                        MainWebViewer.IsVisible = false;
                        StkWhite.IsVisible = true;
                        await DisplayNetworkErrorAlert(url);
                        // The failed URL is recorded after the alert closes, so CurrentUrl keeps
                        // the page that was attempted.
                        UrlHandler.CurrentUrl = url;
                    }
                }
                else
                {
                    MainWebViewer.IsVisible = true;
                    StkWhite.IsVisible = false;

                    await UpdateHandbookNameIfNecessary(handbook);
                    UrlHandler.CurrentUrl = url;
                }
            }
            catch (Exception)
            {
            }
        }


        public async Task DisplayNetworkErrorAlert(string url)
        {
            // DisplayAlert returns true for the accept button (TryAgain). Reload then raises
            // Navigated again, which repeats the error check.
            bool tryAgain = await DisplayAlert(Texts.NetworkErrorTitle, Texts.NetworkErrorDescription + ": " + url, Texts.TryAgain, Texts.Cancel);
            if (tryAgain)
            {
                MainWebViewer.Reload();
            }
        }

        async Task<bool> IsOnAndroidErrorPage()
        {
            // A null or empty body is treated as a normal page.
            string content = await MainWebViewer.EvaluateJavascript("document.body.innerHTML");
            if (string.IsNullOrEmpty(content))
            {
                return false;
            }

            // The check matches exact, case-sensitive English phrases; the second phrase includes
            // a trailing space.
            bool result =
                content.Contains("Webpage not available")
                || content.Contains("unhandled exception ")
                || content.Contains("The resource you are looking for has been removed");

            return result;
        }

        void BtnBack_OnClicked(object sender, EventArgs e)
        {
            if (MainWebViewer.CanGoBack)
                MainWebViewer.GoBack();
        }

        void BtnForward_OnClicked(object sender, EventArgs e)
        {
            if (MainWebViewer.CanGoForward)
                MainWebViewer.GoForward();
        }

        void BtnHome_OnClicked(object sender, EventArgs e)
        {
            var handbook = HandbooksService.GetCurrentHandbook();
            // Home reloads the start URL of the current handbook, not the URL the viewer started
            // with.
            MainWebViewer.Source = UrlHandler.GetHandbookUrl(handbook);
        }

        /// <summary>
        /// Returning true consumes the hardware back press while the viewer has history; returning
        /// false lets the page handle it as usual.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (MainWebViewer.CanGoBack)
            {
                MainWebViewer.GoBack();
                return true;
            }

            return false;
        }

        /// <summary>
        /// When downloading file on Android, an error occurs. This code removes the "download" attribute hah the "a" tags.
        /// </summary>
        static async void RemoveDownloadAttributeFromATags(WebViewer webView)
        {
            await webView.EvaluateJavascript(
                               "for (var i = 0; i<document.getElementsByTagName('a').length; i++) { document.getElementsByTagName('a')[i].removeAttribute('download'); };");
        }

        /// <summary>
        /// Get handbook name
        /// </summary>
        async Task<string> GetHandbookNameFromWebPageTitle()
        {
            // The script result may be wrapped in quotes, so at most one leading and one trailing
            // quote are removed. For example, "\"Manual - Digitale håndbøker\"" becomes "Manual".
            // A lone quote becomes an empty string, which the caller ignores.
            string name = await MainWebViewer.EvaluateJavascript("document.title");

            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (name.StartsWith("\""))
            {
                name = name.Substring(1);
            }
            if (name.EndsWith("\""))
            {
                name = name.Substring(0, name.Length - 1);
            }
            name = name.Replace(" - Digitale håndbøker", "");
            return name;
        }

        async void BtnSettings_OnClicked(object sender, EventArgs e)
        {
            Handbook handbook = HandbooksService.GetCurrentHandbook();
            await Navigation.PushModalAsync(new LoginPage(LoginPageMode.EditHandbook, handbook));
        }

        void BtnChooseUrl_OnClicked(object sender, EventArgs e)
        {
            HandbookPicker.OpenPicker();
        }

        async void HandbookPickerOnOnHandbookSelected(object sender, EventArgs e)
        {
            // The cast throws if the picker raises the event with any other EventArgs type.
            var handbookEvent = (HandbookEventArgs)e;
            string handbookId = handbookEvent.Id;
            if (handbookEvent.IsAddNew)
            {
                // When adding a new handbook, Id is not used and LoginPage receives null.
                await Navigation.PushModalAsync(new LoginPage(LoginPageMode.CreateNewHandbook, null));
            }
            else
            {
                Handbook handbook = HandbooksService.GetHandbook(handbookId);
                // The handbook is made current before the source changes, so the Navigated
                // handler's GetCurrentHandbook call sees the new handbook.
                HandbooksService.SaveAndSetCurrentHandbook(handbook);
                MainWebViewer.Source = UrlHandler.GetHandbookUrl(handbook);
            }
        }
    }
}
