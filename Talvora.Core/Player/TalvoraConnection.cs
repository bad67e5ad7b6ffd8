/*
 * Carries requests and events between the phone and a player over one TCP connection, one JSON
 * object per line. Each request gets a new id and a TaskCompletionSource, which is kept in
 * _pending. A single read loop, started by the constructor, matches each answer line to its id and
 * completes that task; it passes event lines to EventReceived. When the stream ends or fails, the
 * loop marks the connection closed, fails every waiting request and raises Closed once.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talvora.Core.Player
{
    /// <summary>
    /// The control connection to a player: one JSON object a line over TCP. A request is
    /// {"id":N,"method":M,"params":{...}}; its answer {"id":N,"result":...} or {"id":N,"error":"..."};
    /// the player pushes events as {"event":NAME,"data":{...}}.
    /// </summary>
    internal sealed class TalvoraConnection : IDisposable
    {
        private readonly TcpClient _client;
        private readonly StreamWriter _writer;
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Holds the requests sent and not yet answered, by id; both the read loop and RequestAsync
        /// remove entries from it.
        /// </summary>
        private readonly ConcurrentDictionary<int, TaskCompletionSource<JToken>> _pending = new ConcurrentDictionary<int, TaskCompletionSource<JToken>>();
        private int _lastId;
        /// <summary>
        /// Set by Close, so that Closed can tell a user's close from one caused by the player or
        /// the network.
        /// </summary>
        private bool _closedByUser;

        private TalvoraConnection(TcpClient client)
        {
            _client = client;
            var stream = client.GetStream();
            // Writes UTF-8 without a byte order mark, ends each line with \n and flushes after
            // each write, so the player gets each request at once.
            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            // Started here and never awaited; it runs for the life of the connection.
            _ = ReadLoopAsync(new StreamReader(stream, Encoding.UTF8));
        }

        /// <summary>Raised off the caller's thread for each event the player pushes.</summary>
        public event Action<string, JObject> EventReceived;

        /// <summary>Raised once when the connection ends; true when Close ended it.</summary>
        public event Action<bool> Closed;

        public bool IsOpen { get; private set; } = true;

        public static async Task<TalvoraConnection> OpenAsync(string host, int port)
        {
            var client = new TcpClient();
            try
            {
                // Gives up after five seconds with a TimeoutException; on any failure the client
                // is disposed before the exception reaches the caller.
                await client.ConnectAsync(host, port).WaitAsync(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
            }
            catch
            {
                client.Dispose();
                throw;
            }
            return new TalvoraConnection(client);
        }

        public async Task<JToken> RequestAsync(string method, object parameters = null)
        {
            // Ids start at 1 and are unique across threads.
            var id = Interlocked.Increment(ref _lastId);
            // Continuations run asynchronously, so code awaiting an answer doesn't hold up the
            // read loop.
            var answer = new TaskCompletionSource<JToken>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Registered before sending, so an answer that comes back quickly still finds its
            // task.
            _pending[id] = answer;
            var line = JsonConvert.SerializeObject(new { id, method, @params = parameters ?? new object() });
            // The lock keeps the lines of two requests from interleaving on the stream.
            await _writeLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (!IsOpen)
                    throw new IOException("The connection to the player is closed.");
                await _writer.WriteLineAsync(line).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Forgets a request that was never sent; the caller gets the exception instead of
                // an answer.
                _pending.TryRemove(id, out _);
                throw;
            }
            finally
            {
                _writeLock.Release();
            }
            return await answer.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// A failed request faults this task with the AggregateException thrown by t.Result, not
        /// with the original exception.
        /// </summary>
        public Task<T> RequestAsync<T>(string method, object parameters = null) =>
            RequestAsync(method, parameters).ContinueWith(t => t.Result.ToObject<T>(), TaskContinuationOptions.ExecuteSynchronously);

        private async Task ReadLoopAsync(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
                {
                    var message = JObject.Parse(line);
                    // A message with an "event" key is an event; any other message is taken as an
                    // answer carrying an "id".
                    if (message["event"] != null)
                        EventReceived?.Invoke((string)message["event"], message["data"] as JObject ?? new JObject());
                    else if (_pending.TryRemove((int)message["id"], out var answer))
                    {
                        // An answer whose id is no longer pending is dropped; an "error" key fails
                        // the request with the player's message, and otherwise its "result"
                        // completes it.
                        if (message["error"] != null)
                            answer.TrySetException(new TalvoraRequestException((string)message["error"]));
                        else
                            answer.TrySetResult(message["result"]);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException)
            {
            }
            // Reached at the end of the stream or on a read failure; from here, every waiting
            // request fails and new requests throw in RequestAsync.
            IsOpen = false;
            foreach (var pending in _pending.Values)
                pending.TrySetException(new IOException("The connection to the player is closed."));
            _pending.Clear();
            Closed?.Invoke(_closedByUser);
        }

        public void Close()
        {
            _closedByUser = true;
            // Disposing the client ends the pending read, which ends the loop and raises Closed
            // with true.
            _client.Dispose();
        }

        public void Dispose() => Close();
    }

    /// <summary>The player refused a request; the message is the player's.</summary>
    public class TalvoraRequestException : Exception
    {
        public TalvoraRequestException(string message) : base(message)
        {
        }
    }
}
