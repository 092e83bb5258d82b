/*
 * The constructor picks a port and starts the listener, then a background thread answers requests
 * one at a time until Dispose closes the listener.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Installer.Tests
{
    /// <summary>
    /// Test helper: an HTTP server on 127.0.0.1 at a free port that serves the given files
    /// (path to bytes) and answers 404 for any other path.
    /// </summary>
    sealed class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, byte[]> _files;

        public string BaseUrl { get; }

        public LocalServer(Dictionary<string, byte[]> files)
        {
            _files = files;
            // Binding port 0 lets the OS choose a free port. It is read, released and then
            // registered with the HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            // A background thread, so a server left running does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext blocks. After Dispose it throws, which ends the thread.
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                byte[] body;
                // Matched on AbsolutePath, which has a leading slash and no query, so keys look
                // like "/X.msi".
                if (_files.TryGetValue(ctx.Request.Url.AbsolutePath, out body))
                {
                    // The length is set for HEAD as well, so a HEAD request reports the size
                    // without a body.
                    ctx.Response.ContentLength64 = body.Length;
                    if (ctx.Request.HttpMethod != "HEAD")
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    ctx.Response.StatusCode = 404;
                }
                // Sends the response and frees the context for the next request.
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
