// Stand-in for the phone platform that loads the app: it starts HandbooksApplication, shows its
// pages on the console and takes a user's touches as commands, one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SolriLia.Apps;
using SolriLia.Apps.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SolriLia.Host
{
    public class PhoneHost
    {
        readonly MainThread _mainThread = new MainThread();
        readonly TextWriter _output;
        readonly Dictionary<WebView, Browser> _browsers = new Dictionary<WebView, Browser>();
        readonly HashSet<Page> _shown = new HashSet<Page>();
        Page _mainPage;
        AlertArguments _alert;
        Picker _picker;

        public PhoneHost(string propertiesFile, TextWriter output)
        {
            _output = output;
            // Links the app opens outside itself are only written to the output, where a phone
            // would hand them to its browser.
            Device.PlatformServices = new PlatformServices(uri => _output.WriteLine("Opened in the device browser: " + uri));
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            // Application.Properties are kept as JSON in the file given to the constructor, where
            // Xamarin.Forms on a phone keeps them in its own format in the app's storage.
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile(propertiesFile));
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => _alert = alert);
            Execute(() => App = new HandbooksApplication());
        }

        public HandbooksApplication App { get; private set; }

        /// <summary>
        /// True once the app is closed: by quit, or by the back button with nothing left to go back to.
        /// </summary>
        public bool Closed { get; private set; }

        internal int Loads { get; set; }

        Page TopPage => App.NavigationProxy.ModalStack.LastOrDefault() ?? App.MainPage;

        public static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                UrlHandler.BaseUrl = args[0];
            }
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolriLia.Apps", "properties.json");
            var host = new PhoneHost(file, Console.Out);
            string line;
            while (!host.Closed && (line = Console.ReadLine()) != null)
            {
                try
                {
                    host.Run(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Runs one command, waits until the app is idle again and returns the screen.
        /// </summary>
        public string Run(string command) => Execute(() => Do(command.Trim()));

        string Execute(Action action)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(_mainThread);
            try
            {
                action();
                // A phone's main thread keeps running; here queued work runs only while a command
                // is handled. It stops once no work is queued and either no page is loading or 30
                // seconds have passed.
                var timeOut = DateTime.UtcNow.AddSeconds(30);
                do
                {
                    Show();
                }
                while (_mainThread.RunNext(Loads > 0 ? 50 : 0) || (Loads > 0 && DateTime.UtcNow < timeOut));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            string screen = Screen();
            _output.Write(screen);
            return screen;
        }

        void Do(string command)
        {
            string[] words = command.Split(' ', 3);
            switch (words[0])
            {
                case "type":
                    Find<Entry>(words[1]).Text = words.Length > 2 ? words[2] : "";
                    break;
                case "tap":
                    var view = Find<View>(words[1]);
                    if (view is Button button)
                    {
                        ((IButtonController)button).SendClicked();
                    }
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    {
                        tap.SendTapped(view);
                    }
                    break;
                case "open":
                    _browsers[Find<WebView>(null)].Open(words[1]);
                    break;
                case "back":
                    if (!TopPage.SendBackButtonPressed())
                    {
                        if (TopPage == App.MainPage)
                        {
                            Closed = true;
                        }
                        else
                        {
                            App.NavigationProxy.PopModalAsync(false);
                        }
                    }
                    break;
                case "pick":
                    var picker = _picker;
                    _picker = null;
                    // A phone opens a picker's list when the picker is focused; here the focused
                    // picker is printed and answered with pick N, which selects item N counting
                    // from 1.
                    picker.SelectedIndex = int.Parse(words[1]) - 1;
                    break;
                case "yes":
                case "no":
                    var alert = _alert;
                    _alert = null;
                    // Alerts are answered with yes or no in place of the dialog a phone shows.
                    alert.SetResult(words[0] == "yes");
                    break;
                case "quit":
                    Closed = true;
                    break;
                default:
                    _output.WriteLine("Commands: type NAME TEXT, tap NAME, open URL, back, pick N, yes, no, quit");
                    break;
            }
        }

        /// <summary>
        /// What a platform does for the page on top: enables it, gives its web views a renderer and
        /// listens to its pickers. When the main page is replaced, the modal pages go with it.
        /// </summary>
        void Show()
        {
            if (App.MainPage != _mainPage)
            {
                _mainPage = App.MainPage;
                while (App.NavigationProxy.ModalStack.Count > 0)
                {
                    App.NavigationProxy.PopModalAsync(false);
                }
            }
            var page = TopPage;
            if (_shown.Add(page))
            {
                page.IsPlatformEnabled = true;
                foreach (var view in Views(page, false))
                {
                    if (view is WebView webView)
                    {
                        _browsers[webView] = new Browser(webView, this);
                    }
                    if (view is Picker picker)
                    {
                        picker.FocusChangeRequested += (sender, e) => _picker = picker;
                    }
                }
            }
        }

        static IEnumerable<Element> Views(Element element, bool visibleOnly)
        {
            if (visibleOnly && element is VisualElement visual && !visual.IsVisible)
            {
                return Enumerable.Empty<Element>();
            }
            return new[] { element }.Concat(element.LogicalChildren.SelectMany(child => Views(child, visibleOnly)));
        }

        T Find<T>(string name) where T : View
        {
            return Views(TopPage, true).OfType<T>().FirstOrDefault(view => name == null || view.StyleId == name || (view as Button)?.Text == name)
                ?? throw new ArgumentException("No " + typeof(T).Name + " " + name + " on the screen");
        }

        string Screen()
        {
            var screen = new StringBuilder("---- " + TopPage.GetType().Name + "\n");
            foreach (var view in Views(TopPage, true))
            {
                switch (view)
                {
                    case Label label when !string.IsNullOrEmpty(label.Text):
                        screen.AppendLine(label.Text);
                        break;
                    case Entry entry:
                        screen.AppendLine($"[{entry.StyleId}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}]");
                        break;
                    case Button button:
                        screen.AppendLine($"({button.StyleId}: {button.Text})");
                        break;
                    case ActivityIndicator _:
                        screen.AppendLine("(activity: loading)");
                        break;
                    case WebView webView when _browsers[webView].Document is var document && document != null:
                        screen.AppendLine($"<web: {_browsers[webView].Url} | {document.Title}>");
                        foreach (var link in document.QuerySelectorAll("a"))
                        {
                            screen.AppendLine($"  <link {link.GetAttribute("href")}{(link.HasAttribute("download") ? " download" : "")}: {link.TextContent}>");
                        }
                        break;
                }
            }
            if (_alert != null)
            {
                screen.AppendLine($"! {_alert.Title}: {_alert.Message} [yes: {_alert.Accept}] [no: {_alert.Cancel}]");
            }
            if (_picker != null)
            {
                screen.AppendLine("? " + _picker.Title);
                for (int i = 0; i < _picker.Items.Count; i++)
                {
                    screen.AppendLine($"  {i + 1}. {_picker.Items[i]}");
                }
            }
            return screen.ToString();
        }
    }
}
