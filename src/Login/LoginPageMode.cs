/*
 * Two enums: why a login page is opened, and the stages a login attempt passes through.
 */
namespace SolriLia.Apps.Login
{
    public enum LoginPageMode
    {
        LoginFirstTime,
        LoginFailed,
        CreateNewHandbook,
        EditHandbook
    }

    public enum LoginStatus
    {
        Start,
        PrepareForLogin,
        TryingToLogIn,
        LoginFailed,
        LoggedIn
    }
}
