/*
 * Drives the app's login, browsing, handbook-choosing and settings flows end to end by sending
 * text commands such as "type", "tap", "open", "pick", "yes" and "back" to a PhoneHost and
 * checking the screen text it returns or writes to a shared StringWriter. xUnit builds a new
 * instance for each test, so each test gets its own properties file under the temp folder and a
 * HandbookPortal on a free loopback port. UrlHandler.BaseUrl is pointed at that portal before the
 * host starts. Calling Start again builds a new host on the same properties file, which is how a
 * test checks what survives a restart. The last tests call UrlHandler, LoginState and
 * HandbooksService directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SolriLia.Apps.Domain;
using SolriLia.Apps.Login;
using SolriLia.Apps.Utils;
using SolriLia.Host;
using SolriLia.Portal;
using Xunit;

// The app's state is static (Application.Current, UrlHandler), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolriLia.Apps.Tests
{
    /// <summary>
    /// The jobs of shared/jobs.md, driven with the stand-in host's commands against the stand-in
    /// portal, on a fresh properties file each.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// The Guid gives each test instance its own file, so handbooks saved by one test do not
        /// show up in another; Dispose deletes it.
        /// </summary>
        readonly string _properties = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        readonly HandbookPortal _portal;
        readonly string _portalUrl;
        StringWriter _output;
        PhoneHost _host;

        public JobTests()
        {
            // Port 0 asks the operating system for a free port; the listener is stopped straight
            // away so HandbookPortal can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _portalUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            _portal = new HandbookPortal(_portalUrl);
            // BaseUrl is static, so every test sets it to its own portal before the host is built.
            UrlHandler.BaseUrl = _portalUrl + "handbok/";
            Start();
        }

        public void Dispose()
        {
            _portal.Dispose();
            File.Delete(_properties);
        }

        void Start()
        {
            // A fresh writer per Start means _output holds only what the newest host wrote, so the
            // restart test sees just the screen shown after restarting.
            _output = new StringWriter();
            _host = new PhoneHost(_properties, _output);
        }

        /// <summary>
        /// Aggregate ignores the running value and keeps only the screen returned by the last
        /// command; with no commands the result is "".
        /// </summary>
        string Run(params string[] commands) => commands.Aggregate("", (screen, command) => _host.Run(command));

        /// <summary>
        /// The defaults are an account the portal accepts; passing password "feil" gets a refused
        /// login instead.
        /// </summary>
        string LogIn(string id = "eksempel", string userName = "ola", string password = "hemmelig")
        {
            return Run("type TxtUrl " + id, "type TxtUserName " + userName, "type TxtPassword " + password, "tap BtnLogin");
        }

        [Fact]
        public void Start_ShowsFirstLogin_ThenOpensTheSavedHandbookAfterRestart()
        {
            // The constructor's Start already wrote the first screen, so it is read from _output
            // rather than from Run.
            Assert.StartsWith("---- LoginPage\n", _output.ToString());
            Assert.Contains("(BtnLogin: Logg inn)", _output.ToString());
            Assert.DoesNotContain("BtnCancel", _output.ToString());

            LogIn();
            // Restarting on the same properties file opens the saved handbook directly instead of
            // the login page.
            Start();

            Assert.Contains($"<web: {_portalUrl}handbok/eksempel | Eksempel AS - Digitale håndbøker>", _output.ToString());
        }

        [Fact]
        public void FirstLogin_OpensAndNamesTheHandbook_AndAnEmptyFieldShowsTheError()
        {
            // Only the URL is filled in, so the login is refused and the LoginPage stays up with
            // the error.
            string screen = Run("type TxtUrl eksempel", "tap BtnLogin");
            Assert.Contains("Ugyldig URL, brukernavn eller passord", screen);
            Assert.StartsWith("---- LoginPage", screen);

            screen = LogIn();

            Assert.Contains($"<web: {_portalUrl}handbok/eksempel | Eksempel AS - Digitale håndbøker>", screen);
            Assert.DoesNotContain("(activity", screen);
            Assert.Equal("Eksempel AS", HandbooksService.GetCurrentHandbook().Name);
        }

        [Fact]
        public void UrlField_CutsAPastedUrlToTheCompanyCode()
        {
            Assert.Contains("[TxtUrl: eksempel]", Run("type TxtUrl https://portal.example/handbok/eksempel/kapittel/1"));
            // The second command replaces "eks" with text that has a URL appended, and the field
            // keeps only the code after "handbok/".
            Assert.Contains("[TxtUrl: bedrift]", Run("type TxtUrl eks", "type TxtUrl ekshttps://portal.example/handbok/bedrift"));
        }

        [Fact]
        public void Help_OpensBothPopupsAndClosesThem()
        {
            Assert.Contains("så er bedriftskoden eksempel", Run("tap BtnUrlHelp"));
            Assert.StartsWith("---- LoginPage", Run("tap BtnClose"));
            Assert.Contains("Passord og brukernavn får du", Run("tap BtnUserNamePasswordHelp"));
            Assert.StartsWith("---- LoginPage", Run("tap BtnClose"));
        }

        [Fact]
        public void Browsing_LoadsPortalLinks_OpensOthersInTheDeviceBrowser_AndDropsDownloadAttributes()
        {
            LogIn();
            string chapter = _portalUrl + "handbok/eksempel/kapittel/1";
            Assert.Contains($"<web: {chapter} |", Run("open /handbok/eksempel/kapittel/1"));
            Assert.Equal(chapter, UrlHandler.CurrentUrl);

            // An address outside the portal opens in the device browser while the web view stays
            // on the chapter.
            string screen = Run("open https://www.example.org/");

            Assert.Contains("Opened in the device browser: https://www.example.org/", _output.ToString());
            Assert.Contains($"<web: {chapter} |", screen);
            Assert.Contains("<link /handbok/eksempel/skjema.pdf: Skjema>", screen);
        }

        [Fact]
        public void BackForwardHomeAndHardwareBack_MoveThroughTheHistory()
        {
            LogIn();
            string home = $"<web: {_portalUrl}handbok/eksempel |", chapter = $"<web: {_portalUrl}handbok/eksempel/kapittel/1 |";
            Run("open /handbok/eksempel/kapittel/1");

            Assert.Contains(home, Run("tap BtnBack"));
            Assert.Contains(chapter, Run("tap BtnForward"));
            Assert.Contains(home, Run("tap BtnHome"));
            // After Home, the hardware back goes to the chapter; two more backs use up the
            // history, and the last one closes the host.
            Assert.Contains(chapter, Run("back"));
            Run("back", "back");

            Assert.True(_host.Closed);
        }

        [Fact]
        public void RefusedLogin_ForgetsTheHandbookAndShowsTheFailedLogin()
        {
            string screen = LogIn(password: "feil");

            Assert.Contains("Ugyldig URL, brukernavn eller passord", screen);
            Assert.Contains("[TxtUrl: eksempel]", screen);
            Assert.Contains("[TxtUserName: ola]", screen);
            // A refused login removes the handbook from the saved list.
            Assert.Empty(HandbooksService.GetHandbooks());

            // The user name typed earlier is still in the field, so only URL and password are
            // retyped; an unknown code is also not saved.
            screen = Run("type TxtUrl ukjent", "type TxtPassword hemmelig", "tap BtnLogin");

            Assert.Contains("[TxtUrl: ukjent]", screen);
            Assert.Empty(HandbooksService.GetHandbooks());
        }

        [Fact]
        public void NetworkError_HidesThePageAndOffersToTryAgain()
        {
            LogIn();
            // Disposing the portal mid-session makes the next page load fail.
            _portal.Dispose();

            string screen = Run("open /handbok/eksempel/kapittel/1");

            Assert.DoesNotContain("<web:", screen);
            Assert.Contains("! Nettverksfeil: Fikk ikke kontakt med server", screen);
            // "yes" retries against the dead portal, so the error comes back; "no" dismisses it.
            Assert.Contains("! Nettverksfeil", Run("yes"));
            Assert.DoesNotContain("! Nettverksfeil", Run("no"));
        }

        [Fact]
        public void ChooseHandbook_ListsTheSavedOnes_AddsOne_AndSwitchesBack()
        {
            LogIn();
            // The saved handbooks are listed first, followed by a final entry for adding one.
            Assert.Contains("1. Eksempel AS\n  2. + Legg til", Run("tap BtnChooseUrl"));
            Assert.Contains("(BtnCancel: Avbryt)", Run("pick 2"));
            Assert.StartsWith("---- MainPage", Run("tap BtnCancel"));

            Run("tap BtnChooseUrl", "pick 2");
            Assert.Contains("Bedrift og Sønn - Digitale håndbøker>", LogIn("bedrift", "kari", "passord 2"));
            Run("tap BtnChooseUrl");
            string screen = Run("pick 1");

            Assert.Contains($"<web: {_portalUrl}handbok/eksempel | Eksempel AS - Digitale håndbøker>", screen);
            Assert.Equal("eksempel", HandbooksService.GetCurrentHandbook().Id);
        }

        [Fact]
        public void Settings_SaveUnderTheOldId_CancelAndForget()
        {
            LogIn();
            Assert.Contains("[TxtUrl: eksempel]", Run("tap BtnSettingds"));
            // "type TxtPassword" with no text empties the field, so saving is refused.
            Assert.Contains("URL, brukernavn og passord må fylles ut", Run("type TxtPassword", "tap BtnSave"));

            string screen = Run("type TxtUrl bedrift", "type TxtUserName kari", "type TxtPassword passord 2", "tap BtnSave");

            Assert.Contains("Bedrift og Sønn - Digitale håndbøker>", screen);
            // Saving under a new id replaces the old entry rather than adding a second one.
            Assert.Equal("bedrift", HandbooksService.GetHandbooks().Single().Id);
            Assert.StartsWith("---- MainPage", Run("tap BtnSettingds", "tap BtnCancel"));

            // Deleting asks for confirmation first; "yes" forgets the handbook and returns to the
            // first login, which has no delete button.
            Assert.Contains("! Glem håndbok", Run("tap BtnSettingds", "tap BtnDelete"));
            screen = Run("yes");

            Assert.Contains("(BtnLogin: Logg inn)", screen);
            Assert.DoesNotContain("BtnDelete", screen);
            Assert.Empty(HandbooksService.GetHandbooks());
        }

        [Theory]
        [InlineData("https://portal.example/handbok/eksempel", "eksempel")]
        [InlineData("https://portal.example/handbok/eksempel/kapittel/1?side=2", "eksempel")]
        [InlineData(" eksempel ", "eksempel")]
        [InlineData("", "")]
        public void UrlHandler_TakesTheCompanyCodeAfterHandbok(string text, string id)
        {
            // The text is trimmed and, when it holds "handbok/", only the next path segment is
            // kept, dropping later segments and the query.
            Assert.Equal(id, UrlHandler.GetHandbookIdentifierFromUrl(text));
        }

        [Fact]
        public void LoginState_FollowsTheAddressesLoaded()
        {
            // The first load of a handbook address prepares a login, a second load of it counts as
            // logged in, and deeper pages keep that. A different code prepares again, and its
            // login address with a wrong password marks the login as failed.
            var state = new LoginState();
            state.SetState(new Uri(UrlHandler.BaseUrl + "eksempel"));
            Assert.True(state.IsPrepareForLogin);
            state.SetState(new Uri(UrlHandler.BaseUrl + "eksempel"));
            Assert.Equal(LoginStatus.LoggedIn, state.LoginStatus);
            state.SetState(new Uri(UrlHandler.BaseUrl + "eksempel/kapittel/1"));
            Assert.Equal(LoginStatus.LoggedIn, state.LoginStatus);
            state.SetState(new Uri(UrlHandler.BaseUrl + "bedrift"));
            Assert.True(state.IsPrepareForLogin);
            state.SetState(new Uri(UrlHandler.BaseUrl + "bedrift/login?username=kari&password=feil"));
            Assert.True(state.IsLogindDidFail);
        }

        [Fact]
        public void HandbooksService_UpdatesUnderAChangedId_AndDeletingTheCurrentMakesTheNextCurrent()
        {
            HandbooksService.SaveAndSetCurrentHandbook(new Handbook("a", "u", "p"));
            HandbooksService.SaveAndSetCurrentHandbook(new Handbook("b", "u", "p"));

            // The updated entry keeps its place in the list and stays current under its new id.
            HandbooksService.UpdateHandbook("b", new Handbook("c", "u", "p"));
            Assert.Equal(new[] { "a", "c" }, HandbooksService.GetHandbooks().Select(h => h.Id));
            Assert.Equal("c", HandbooksService.GetCurrentHandbook().Id);

            // Deleting the current handbook makes the remaining one current; deleting the last
            // leaves no current handbook.
            HandbooksService.DeleteHandbook("c");
            Assert.Equal("a", HandbooksService.GetCurrentHandbook().Id);
            HandbooksService.DeleteHandbook("a");
            Assert.Null(HandbooksService.GetCurrentHandbook());
        }
    }
}
