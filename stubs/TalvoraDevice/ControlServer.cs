// Stand-in for the player device: the control server. One JSON object a line over TCP on --port:
// requests {"id","method","params"}, answers {"id","result"} or {"id","error"}, and events
// {"event","data"} pushed to connected phones.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TalvoraDevice
{
    internal sealed class ControlServer : IDisposable
    {
        private readonly Player _player;
        private readonly TcpListener _listener;

        public ControlServer(Player player)
        {
            _player = player;
            _listener = new TcpListener(player.Options.Address, player.Options.Port);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            _ = AcceptAsync();
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception ex) when (ex is ObjectDisposedException || ex is SocketException)
                {
                    return;
                }
                var session = new Session(_player, client);
                _player.Opened(session);
                _ = session.RunAsync();
            }
        }

        public void Dispose() => _listener.Stop();
    }

    /// <summary>One phone's connection.</summary>
    public sealed class Session : IDisposable
    {
        private readonly Player _player;
        private readonly TcpClient _client;
        private readonly StreamWriter _writer;
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);

        internal Session(Player player, TcpClient client)
        {
            _player = player;
            _client = client;
            _writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
        }

        /// <summary>The phone that asked, once it has said which.</summary>
        public string Phone { get; set; }

        /// <summary>True once a registered phone has connected: it gets the pushed events.</summary>
        public bool Connected { get; set; }

        public IPAddress RemoteAddress => ((IPEndPoint)_client.Client.RemoteEndPoint).Address;

        internal async Task RunAsync()
        {
            var reader = new StreamReader(_client.GetStream(), Encoding.UTF8);
            try
            {
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    var request = JObject.Parse(line);
                    var id = (int)request["id"];
                    object answer;
                    try
                    {
                        answer = new { id, result = await _player.HandleAsync(this, (string)request["method"], request["params"] as JObject ?? new JObject()) };
                    }
                    catch (DeviceException ex)
                    {
                        answer = new { id, error = ex.Message };
                    }
                    await WriteAsync(answer);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException)
            {
            }
            finally
            {
                _player.Closed(this);
                _client.Dispose();
            }
        }

        public void Push(string name, object data) => _ = WriteAsync(new { @event = name, data });

        private async Task WriteAsync(object message)
        {
            await _writeLock.WaitAsync();
            try
            {
                await _writer.WriteLineAsync(JsonConvert.SerializeObject(message));
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException)
            {
            }
            finally
            {
                _writeLock.Release();
            }
        }

        public void Dispose()
        {
            _writeLock.Wait();
            _client.Dispose();
            _writeLock.Release();
        }
    }
}
