// Stand-in for the player device: its file server (library database, covers, lyrics) on
// --http-port, GET only.
using System;
using System.Net;
using System.Threading.Tasks;

namespace TalvoraDevice
{
    internal sealed class HttpServer : IDisposable
    {
        private readonly Player _player;
        private readonly HttpListener _listener = new HttpListener();

        public HttpServer(Player player)
        {
            _player = player;
            _listener.Prefixes.Add($"http://{player.Options.Address}:{player.Options.HttpPort}/");
            _listener.Start();
            _ = ServeAsync();
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }
                var body = _player.Serve(context.Request.Url.AbsolutePath);
                context.Response.StatusCode = body == null ? 404 : 200;
                if (body != null)
                {
                    context.Response.ContentLength64 = body.Length;
                    await context.Response.OutputStream.WriteAsync(body);
                }
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
