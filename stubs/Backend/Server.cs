// Stand-in for the game's web back end (not in the repository): an HTTP server on loopback that
// answers the game's form POSTs (Game) and serves the asset files (lists and bundles) by GET.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Backend
{
    public class Server
    {
        private HttpListener __listener;
        private Task __loop;
        private string __assets;

        public int port { get; private set; }
        public Game game { get; private set; }

        /// <summary>
        /// Listens on http://127.0.0.1:port/ (port 0: a free one, see port). POSTs are answered
        /// by the game's functions, GETs with the file at that path under assetsDir.
        /// </summary>
        public void Start(int port, string seedPath, string assetsDir, string statePath = null)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            game = new Game(seedPath, statePath);
            __assets = string.IsNullOrEmpty(assetsDir) ? null : Path.GetFullPath(assetsDir);
            __listener = new HttpListener();
            __listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            __listener.Start();
            this.port = port;
            __loop = Task.Run(__Run);
        }

        public void Stop()
        {
            if (__listener == null)
            {
                return;
            }
            __listener.Close();
            __loop.Wait();
            __listener = null;
        }

        private async Task __Run()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await __listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => __Handle(context));
            }
        }

        private void __Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                byte[] body = null;
                if (request.HttpMethod == "POST")
                {
                    using (var stream = new MemoryStream())
                    {
                        request.InputStream.CopyTo(stream);
                        body = game.Post(__Form(request.ContentType, stream.ToArray()));
                    }
                    response.StatusCode = body == null ? 400 : 200;
                }
                else if (request.HttpMethod == "GET")
                {
                    var path = __File(request.Url.AbsolutePath);
                    body = path == null ? null : File.ReadAllBytes(path);
                    response.StatusCode = body == null ? 404 : 200;
                    Console.WriteLine("GET " + request.Url.AbsolutePath + " " + response.StatusCode);
                }
                else
                {
                    response.StatusCode = 405;
                }
                body = body ?? new byte[0];
                response.ContentType = "application/octet-stream";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>
        /// The file for a URL path under the assets folder, or null when missing or outside it.
        /// </summary>
        private string __File(string urlPath)
        {
            if (__assets == null)
            {
                return null;
            }
            var root = __assets.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var path = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(urlPath).TrimStart('/')));
            return path.StartsWith(root, StringComparison.Ordinal) && File.Exists(path) ? path : null;
        }

        /// <summary>
        /// The fields of a form body: WWWForm sends application/x-www-form-urlencoded when it
        /// holds only fields, multipart/form-data when it holds binary data.
        /// </summary>
        private static Dictionary<string, string> __Form(string contentType, byte[] body)
        {
            var form = new Dictionary<string, string>();
            var text = Encoding.UTF8.GetString(body);
            var boundary = Regex.Match(contentType ?? string.Empty, "boundary=\"?([^\";]+)\"?");
            if (boundary.Success)
            {
                foreach (var part in text.Split("--" + boundary.Groups[1].Value))
                {
                    var head = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    var name = Regex.Match(head < 0 ? string.Empty : part.Substring(0, head), "\\bname=\"?([^\";\r\n]*)");
                    if (name.Success)
                    {
                        var value = part.Substring(head + 4);
                        form[name.Groups[1].Value] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
                    }
                }
                return form;
            }
            foreach (var pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var i = pair.IndexOf('=');
                var key = i < 0 ? pair : pair.Substring(0, i);
                form[__Decode(key)] = i < 0 ? string.Empty : __Decode(pair.Substring(i + 1));
            }
            return form;
        }

        private static string __Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
