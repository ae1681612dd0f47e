/*
 * Serves exactly one request on a free loopback port: a background task waits for it, decodes the
 * form field into XML with the server's XmlParser, passes the parsed user data to the answer
 * callback and writes back its status and body. Dispose closes the listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Garviro.LanriNo.WebApi.Library.Models;
using Garviro.LanriNo.WebApi.Library.V1.Xml;

namespace LanriNo.Tests
{
    /// <summary>
    /// One-request HTTP endpoint on 127.0.0.1 that decodes the app's POST the way the server does
    /// and answers with the given status and body.
    /// </summary>
    public sealed class LoopbackApi : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LoopbackApi(Func<LanriNoUserData, (int Status, string Body)> answer)
        {
            Url = $"http://127.0.0.1:{FreePort()}/api/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(async () =>
            {
                var context = await _listener.GetContextAsync();
                var form = new StreamReader(context.Request.InputStream).ReadToEnd();
                // The body must start with "data=" followed by URL-encoded Base64 of the XML; any
                // other body makes this task throw.
                var xml = Convert.FromBase64String(WebUtility.UrlDecode(form.Substring("data=".Length)));
                var parser = new XmlParser();
                XmlDocument document = parser.ValidateAndReadXML(xml);
                var (status, body) = answer(parser.ParseXmlDocument(document));
                context.Response.StatusCode = status;
                // A null body is sent as an empty response.
                var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            });
        }

        public string Url { get; }

        public static int FreePort()
        {
            // Binding port 0 makes the system choose a free port, which is read and released for
            // the caller to bind.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        public void Dispose() => _listener.Close();
    }
}
