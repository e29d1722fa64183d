// Stand-in for the handbook portal, which can't be had here: a small web server on loopback that
// keeps the handbooks of handbooks.json behind their user names and passwords, with the portal's
// login, session cookie, pages and error pages.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace SolriLia.Portal
{
    public class HandbookPortal : IDisposable
    {
        record Handbook(string Id, string Name, string UserName, string Password);

        const string ServerError = "An unhandled exception occurred during the execution of the current web request.";
        const string NotFound = "The resource you are looking for has been removed, had its name changed, or is temporarily unavailable.";

        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, Handbook> _handbooks;
        readonly ConcurrentDictionary<string, string> _sessions = new ConcurrentDictionary<string, string>();

        public HandbookPortal(string prefix)
        {
            string data = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "handbooks.json"));
            _handbooks = JsonSerializer.Deserialize<List<Handbook>>(data).ToDictionary(h => h.Id);
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            using var portal = new HandbookPortal(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
            Console.WriteLine("Handbook portal listening");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose() => _listener.Close();

        void Serve()
        {
            while (_listener.IsListening)
            {
                try
                {
                    var context = _listener.GetContext();
                    Handle(context.Request, context.Response);
                    context.Response.Close();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is IOException)
                {
                }
            }
        }

        void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            // /handbok/{id}/...
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            if (path.Length < 2 || path[0] != "handbok" || !_handbooks.TryGetValue(path[1], out var handbook))
            {
                Write(response, 404, "Not found", NotFound);
            }
            else if (path.Length == 3 && path[2] == "login")
            {
                if (request.QueryString["username"] == handbook.UserName && request.QueryString["password"] == handbook.Password)
                {
                    string session = Guid.NewGuid().ToString("N");
                    _sessions[session] = handbook.Id;
                    response.Headers.Add("Set-Cookie", "session=" + session + "; Path=/");
                    response.Redirect("/handbok/" + handbook.Id);
                }
                else
                {
                    Write(response, 500, "Server error", ServerError);
                }
            }
            else if (request.Cookies["session"] is Cookie cookie && _sessions.TryGetValue(cookie.Value, out var id) && id == handbook.Id)
            {
                string home = "/handbok/" + handbook.Id;
                Write(response, 200, handbook.Name + " - Digitale håndbøker",
                    $"<h1>{handbook.Name}</h1><a href=\"{home}/kapittel/1\">Kapittel 1</a> <a href=\"{home}\">Forside</a> "
                    + $"<a href=\"https://www.example.org/\">Lovdata</a> <a href=\"{home}/skjema.pdf\" download>Skjema</a>");
            }
            else
            {
                Write(response, 500, "Server error", ServerError);
            }
        }

        static void Write(HttpListenerResponse response, int status, string title, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes($"<html><head><title>{title}</title></head><body>{body}</body></html>");
            response.StatusCode = status;
            response.ContentType = "text/html; charset=utf-8";
            response.OutputStream.Write(bytes);
        }
    }
}
