/*
 * Logs in by pointing a WebViewer, given the one shared cookie container, at the handbook's login
 * address with the credentials in the query. Logs out by marking each cookie the container gives
 * for BaseUrl as expired.
 */
using System;
using System.Net;
using SolriLia.Apps.ContentPages;
using SolriLia.Apps.Domain;

namespace SolriLia.Apps.Utils
{
    /// <summary>
    /// Logs the web view in on the portal, whose session lives in one cookie container.
    /// </summary>
    public static class WebViewLoginService
    {
        static readonly CookieContainer Cookies = new CookieContainer();

        public static void PrepareWebLoginPage(WebViewer webViewer, Handbook handbook)
        {
            webViewer.Cookies = Cookies;
            // Escaping keeps an & or = in a name or password from breaking the query.
            webViewer.Source = UrlHandler.GetHandbookUrl(handbook) + "/login?username=" + Uri.EscapeDataString(handbook.UserName)
                + "&password=" + Uri.EscapeDataString(handbook.Password);
        }

        public static void LogoutCurrentUser()
        {
            foreach (Cookie cookie in Cookies.GetCookies(new Uri(UrlHandler.BaseUrl)))
            {
                cookie.Expired = true;
            }
        }
    }
}
