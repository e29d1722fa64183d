/*
 * Configures one page for four modes (first login, failed login, adding a handbook, editing one)
 * and turns its form into a Handbook. The constructor hooks URL handling and help popups, then
 * PopulateViews fills the title, name, error label, the three entries and the button set. Login
 * and Save rebuild a Handbook from the form, show an error if it is incomplete, else store it
 * through HandbooksService and open it. _handbookId keeps the id the page was filled with, so Save
 * and Delete target that entry even if the URL field changes.
 */
using System;
using SolriLia.Apps.Domain;
using SolriLia.Apps.Icons;
using SolriLia.Apps.Login;
using SolriLia.Apps.Utils;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace SolriLia.Apps.ContentPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
		/// <summary>
		/// Set only by PopulateViews; stays null when the page was opened without a handbook or
		/// reset after a delete.
		/// </summary>
		private string _handbookId = null;

		public LoginPage(LoginPageMode pageMode, Handbook handbook = null)
		{
			InitializeComponent();

			// Subscribed before PopulateViews, so the URL that PopulateFormWithHandbook writes
			// into an empty field also goes through TxtUrlOnTextChanged and is reduced to an
			// identifier.
			TxtUrl.TextChanged += TxtUrlOnTextChanged;

			SetUpInfoButtonsTapRecognizer();
			PopulateViews(pageMode, handbook);
		}

		private void PopulateViews(LoginPageMode pageMode, Handbook handbook, bool showCancelOnLogin = false)
		{
			_handbookId = handbook?.Id;

			LblTitle.Text = GetTitle(pageMode);
			LblHandbookName.Text = handbook?.Name;
			LblHandbookName.IsVisible = !string.IsNullOrEmpty(LblHandbookName.Text);
			// Only LoginFailed opens with a message; every other mode clears any message left from
			// an earlier attempt, as when Delete repopulates the page.
			LblErrorMesssage.Text = pageMode == LoginPageMode.LoginFailed ? Texts.LoginError : null;
			LblErrorMesssage.IsVisible = !string.IsNullOrEmpty(LblErrorMesssage.Text);

			PopulateFormWithHandbook(handbook);
			PopulateButtons(pageMode, showCancelOnLogin);
		}

		private void PopulateButtons(LoginPageMode pageMode, bool showCancelOnLogin = false)
		{
			switch (pageMode)
			{
				case LoginPageMode.LoginFirstTime:
				case LoginPageMode.LoginFailed:
					BtnLogin.IsVisible = true;
					BtnSave.IsVisible = false;
					// The constructor never passes showCancelOnLogin, so on that path Cancel stays
					// hidden for first or failed login.
					BtnCancel.IsVisible = showCancelOnLogin;
					BtnDelete.IsVisible = false;
					break;

				case LoginPageMode.CreateNewHandbook:
					BtnLogin.IsVisible = true;
					BtnSave.IsVisible = false;
					BtnCancel.IsVisible = true;
					BtnDelete.IsVisible = false;
					break;

				case LoginPageMode.EditHandbook:
					BtnLogin.IsVisible = false;
					BtnSave.IsVisible = true;
					BtnCancel.IsVisible = true;
					BtnDelete.IsVisible = true;
					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(pageMode), pageMode, null);
			}
		}

		private string GetTitle(LoginPageMode pageMode)
		{
			switch (pageMode)
			{
				case LoginPageMode.LoginFirstTime:
				case LoginPageMode.LoginFailed:
					return Texts.Login;

				case LoginPageMode.CreateNewHandbook:
					return Texts.Add;

				case LoginPageMode.EditHandbook:
					return Texts.Edit;

				default:
					throw new ArgumentOutOfRangeException(nameof(pageMode), pageMode, null);
			}
		}

		private void BtnLogin_OnClicked(object sender, EventArgs e)
		{
			var handbook = GetHandbookFromForm();
			// Null means the URL gave no identifier or the user name or password is empty.
			if (handbook == null)
			{
				LblErrorMesssage.Text = Texts.LoginError;
				LblErrorMesssage.IsVisible = true;
				return;
			}

			HandbooksService.SaveAndSetCurrentHandbook(handbook);
			HandbooksApplication.Current.OpenHandbook(handbook);
		}

		private void BtnSave_OnClicked(object sender, EventArgs e)
		{
			var handbook = GetHandbookFromForm();
			if (handbook == null)
			{
				LblErrorMesssage.Text = Texts.LoginValidationError;
				LblErrorMesssage.IsVisible = true;
				return;
			}

			// Passes the id the page was opened with together with the new form values, so the
			// edited identifier may differ from _handbookId.
			HandbooksService.UpdateHandbook(_handbookId, handbook);
			HandbooksApplication.Current.OpenHandbook(handbook);
		}

		private async void BtnCancel_OnClicked(object sender, EventArgs e)
		{
			await Navigation.PopModalAsync();
		}

		private async void BtnDelete_OnClicked(object sender, EventArgs e)
		{
			var res = await DisplayAlert(Texts.Delete, Texts.DeleteAreYouSure, Texts.Yes, Texts.No);
			if (res)
			{
				HandbooksService.DeleteHandbook(_handbookId);
				var currentHandbook = HandbooksService.GetCurrentHandbook();
				if (currentHandbook != null)
				{
					HandbooksApplication.Current.OpenHandbook(currentHandbook);
				}
				else
				{
					// With no current handbook left, the page switches in place to first-login
					// mode with an empty form and no Cancel button.
					PopulateViews(LoginPageMode.LoginFirstTime, null);
				}
			}
		}

		private void SetUpInfoButtonsTapRecognizer()
		{
			var urlHelpTapRecognizer = new TapGestureRecognizer();
			urlHelpTapRecognizer.Tapped += async (s, e) =>
			{
				await Navigation.PushPopupAsync(new HelpPage(Texts.InsertUrl, Texts.LoginUrlHelp), true);
			};
			BtnUrlHelp.GestureRecognizers.Add(urlHelpTapRecognizer);

			var userNameHelpTapRecognizer = new TapGestureRecognizer();
			userNameHelpTapRecognizer.Tapped += async (s, e) =>
			{
				await Navigation.PushPopupAsync(new HelpPage(Texts.UserNameAndPassword, Texts.LoginUserNamePaswordHelp), true);
			};
			BtnUserNamePasswordHelp.GestureRecognizers.Add(userNameHelpTapRecognizer);
		}

		private Handbook GetHandbookFromForm()
		{
			var id = UrlHandler.GetHandbookIdentifierFromUrl(TxtUrl.Text);
			// All three values must be non-empty; the raw URL text is never stored, only the
			// identifier taken from it.
			return string.IsNullOrEmpty(id) || string.IsNullOrEmpty(TxtUserName.Text) || string.IsNullOrEmpty(TxtPassword.Text) ? null : new Handbook(id, TxtUserName.Text, TxtPassword.Text);
		}

		private void PopulateFormWithHandbook(Handbook handbook)
		{
			TxtUrl.Text = handbook?.Id;
			TxtUserName.Text = handbook?.UserName;
			TxtPassword.Text = handbook?.Password;
		}

		private void TxtUrlOnTextChanged(object sender, TextChangedEventArgs args)
		{
			string oldText = args.OldTextValue;
			string newText = args.NewTextValue;

			int httpsStartIndex = string.IsNullOrEmpty(newText) ? 0 : newText.LastIndexOf("https://");
			if (httpsStartIndex > 0)
			{
				newText = newText.Substring(httpsStartIndex);
				// Assigning TxtUrl.Text raises this handler again, now with non-empty old text.
				TxtUrl.Text = UrlHandler.GetHandbookIdentifierFromUrl(newText);
			}
			else if (string.IsNullOrEmpty(oldText))
			{
				TxtUrl.Text = UrlHandler.GetHandbookIdentifierFromUrl(newText);
			}
		}
	}
}
