/*
 * Chooses the first screen: a MainPage for the handbook that HandbooksService reports as current,
 * or the first-time LoginPage when it reports none; OpenHandbook later replaces the main page, and
 * other code reaches it through Current.
 */
using SolriLia.Apps.ContentPages;
using SolriLia.Apps.Domain;
using SolriLia.Apps.Login;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriLia.Apps
{
    /// <summary>
    /// The app's start: opens the current handbook, or the first-time login when none is saved.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HandbooksApplication : Application
    {
        public HandbooksApplication()
        {
            InitializeComponent();

            // Null also comes back when the saved current id matches no saved handbook.
            var handbook = HandbooksService.GetCurrentHandbook();
            if (handbook != null)
            {
                OpenHandbook(handbook);
            }
            else
            {
                MainPage = new LoginPage(LoginPageMode.LoginFirstTime);
            }
        }

        public static new HandbooksApplication Current => (HandbooksApplication)Application.Current;

        public void OpenHandbook(Handbook handbook)
        {
            MainPage = new MainPage(handbook);
        }
    }
}
