using System;
using SolriLia.Apps.Utils;

namespace SolriLia.Apps.Login
{
    /// <summary>
    /// Follows a login from the addresses the web view loads: the first page of a handbook needs a
    /// login, the portal's login address is only shown when the login failed, and the next page of
    /// the same handbook is shown logged in.
    /// </summary>
    public class LoginState
    {
        string _handbookId;

        public LoginStatus LoginStatus { get; private set; } = LoginStatus.Start;

        public bool IsPrepareForLogin => LoginStatus == LoginStatus.PrepareForLogin;

        public bool IsLogindDidFail => LoginStatus == LoginStatus.LoginFailed;

        public void SetState(Uri uri)
        {
            string handbookId = UrlHandler.GetHandbookIdentifierFromUrl(uri.AbsolutePath);
            if (uri.AbsolutePath.EndsWith("/" + handbookId + "/login"))
            {
                LoginStatus = LoginStatus.LoginFailed;
            }
            else if (handbookId != _handbookId)
            {
                LoginStatus = LoginStatus.PrepareForLogin;
            }
            else if (IsPrepareForLogin)
            {
                LoginStatus = LoginStatus.LoggedIn;
            }
            _handbookId = handbookId;
        }
    }
}
