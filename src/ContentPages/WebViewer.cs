/*
 * Extends the Xamarin.Forms web view with a JavaScript-evaluation delegate and a URL reload.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SolriLia.Apps.ContentPages
{
    public class WebViewer : WebView
    {
        /// <summary>
        /// OneWayToSource: a delegate set on this view flows out to the bound property; nothing
        /// flows back.
        /// </summary>
        public static BindableProperty EvaluateJavascriptProperty = BindableProperty.Create(
            nameof(EvaluateJavascript),
            typeof(Func<string, Task<string>>),
            typeof(WebViewer),
            null,
            BindingMode.OneWayToSource);

        public Func<string, Task<string>> EvaluateJavascript
        {
            get { return (Func<string, Task<string>>) GetValue(EvaluateJavascriptProperty); }
            set { SetValue(EvaluateJavascriptProperty, value); }
        }

        public void Reload()
        {
            var uws = Source as UrlWebViewSource;
            if (uws != null)
            {
                // The string converts to a new UrlWebViewSource, forcing a reload; other sources
                // are untouched.
                Source = uws.Url;
            }
        }
    }
}
