// Stand-in for the phone platform's web view renderer: it loads the WebView's pages over HTTP,
// builds them with AngleSharp, runs scripts on them with AngleSharp.Js and keeps their history.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Js;
using SolriLia.Apps.ContentPages;
using Xamarin.Forms;

namespace SolriLia.Host
{
    class Browser
    {
        readonly WebView _view;
        readonly PhoneHost _host;
        /// <summary>
        /// AngleSharp builds the page's document and runs its scripts but draws nothing, where a
        /// phone's web view also lays out and shows the page.
        /// </summary>
        readonly IBrowsingContext _context = BrowsingContext.New(Configuration.Default.WithJs());
        readonly CookieContainer _cookies = new CookieContainer();
        readonly List<string> _history = new List<string>();
        int _index = -1;
        int _loads;
        bool _settingSource;

        public Browser(WebView view, PhoneHost host)
        {
            _view = view;
            _host = host;
            view.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName && !_settingSource)
                {
                    Navigate(Url, WebNavigationEvent.NewPage);
                }
            };
            // Back and forward fetch the page again from the stub's own history list; a phone's
            // web view can show it from its cache instead.
            view.GoBackRequested += (sender, e) => Navigate(_history[_index - 1], WebNavigationEvent.Back);
            view.GoForwardRequested += (sender, e) => Navigate(_history[_index + 1], WebNavigationEvent.Forward);
            if (view is WebViewer viewer)
            {
                viewer.EvaluateJavascript = script => Task.FromResult(Document?.ExecuteScript(script)?.ToString());
            }
            Navigate(Url, WebNavigationEvent.NewPage);
        }

        public IDocument Document { get; private set; }

        public string Url => (_view.Source as UrlWebViewSource)?.Url;

        /// <summary>
        /// Follows a link of the page shown.
        /// </summary>
        public void Open(string link) => Navigate(new Uri(new Uri(Url), link).ToString(), WebNavigationEvent.NewPage);

        async void Navigate(string url, WebNavigationEvent navigationEvent)
        {
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(navigationEvent, source, url);
            _view.SendNavigating(navigating);
            if (navigating.Cancel)
            {
                return;
            }

            int load = ++_loads;
            _host.Loads++;
            try
            {
                string address = url, html;
                var result = WebNavigationResult.Success;
                try
                {
                    using var client = new HttpClient(new HttpClientHandler { CookieContainer = _view.Cookies ?? _cookies });
                    using var response = await client.GetAsync(url);
                    address = response.RequestMessage.RequestUri.ToString();
                    html = await response.Content.ReadAsStringAsync();
                }
                catch (HttpRequestException)
                {
                    html = "<html><head><title>Webpage not available</title></head><body><h2>Webpage not available</h2></body></html>";
                    result = WebNavigationResult.Failure;
                }
                var document = await _context.OpenAsync(response => response.Content(html).Address(address));
                // A newer load has started since: only the last one is shown.
                if (load != _loads)
                {
                    return;
                }

                Document = document;
                if (navigationEvent != WebNavigationEvent.NewPage)
                {
                    _index += navigationEvent == WebNavigationEvent.Back ? -1 : 1;
                }
                else if (_index < 0 || _history[_index] != address)
                {
                    _history.RemoveRange(_index + 1, _history.Count - _index - 1);
                    _history.Add(address);
                    _index++;
                }
                _settingSource = true;
                _view.SetValueFromRenderer(WebView.SourceProperty, new UrlWebViewSource { Url = address });
                _settingSource = false;
                ((IWebViewController)_view).CanGoBack = _index > 0;
                ((IWebViewController)_view).CanGoForward = _index < _history.Count - 1;
                _view.SendNavigated(new WebNavigatedEventArgs(navigationEvent, source, address, result));
            }
            finally
            {
                _host.Loads--;
            }
        }
    }
}
