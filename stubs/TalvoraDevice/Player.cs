// Stand-in for the player device: the player itself, its state and its requests. Each part of
// the player (pairing, library, playback, ...) adds its state and its request handlers in a file of
// its own (Player.*.cs): a handler is a method marked [Request("name")] that takes the asking
// Session and the request's params and returns the result (or a Task of it); a DeviceException is
// answered as the request's error. Files go over HTTP by [Http("first/path/segment")] handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace TalvoraDevice
{
    public sealed partial class Player : IDisposable
    {
        private static readonly Dictionary<string, MethodInfo> Requests = typeof(Player)
            .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(m => m.GetCustomAttribute<RequestAttribute>() != null)
            .ToDictionary(m => m.GetCustomAttribute<RequestAttribute>().Name);

        private static readonly Dictionary<string, MethodInfo> HttpRoutes = typeof(Player)
            .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(m => m.GetCustomAttribute<HttpAttribute>() != null)
            .ToDictionary(m => m.GetCustomAttribute<HttpAttribute>().Segment);

        private readonly List<Session> _sessions = new List<Session>();
        private Discovery _discovery;
        private ControlServer _control;
        private HttpServer _http;

        public Player(DeviceOptions options)
        {
            Options = options;
        }

        public DeviceOptions Options { get; }

        /// <summary>Guards the player's state: requests from several phones and the clock.</summary>
        public object Gate { get; } = new object();

        /// <summary>Starts discovery, the control server and the file server.</summary>
        public Player Start()
        {
            _discovery = new Discovery(Options);
            _control = new ControlServer(this);
            _http = new HttpServer(this);
            LogInFromOptions();
            return this;
        }

        public string DataFile(string name) => Path.Combine(Options.DataFolder, name);

        [Request("info")]
        private object Info(Session session, JObject p) => new
        {
            name = Options.Name,
            model = Options.Model,
            version = Options.Version,
            address = Options.Address.ToString(),
        };

        internal async Task<JToken> HandleAsync(Session session, string method, JObject parameters)
        {
            if (!Requests.TryGetValue(method, out var handler))
                throw new DeviceException($"unknown request {method}");
            object result;
            try
            {
                result = handler.Invoke(this, new object[] { session, parameters });
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
            if (result is Task task)
            {
                await task;
                result = task.GetType().GetProperty("Result")?.GetValue(task);
            }
            return result == null ? JValue.CreateNull() : JToken.FromObject(result);
        }

        /// <summary>The file a GET of this path serves, or null for none.</summary>
        internal byte[] Serve(string path)
        {
            var segments = path.Trim('/').Split('/', 2);
            if (!HttpRoutes.TryGetValue(segments[0], out var handler))
                return null;
            return (byte[])handler.Invoke(this, new object[] { segments.Length > 1 ? Uri.UnescapeDataString(segments[1]) : "" });
        }

        internal void Opened(Session session)
        {
            lock (_sessions)
                _sessions.Add(session);
        }

        internal void Closed(Session session)
        {
            lock (_sessions)
                _sessions.Remove(session);
        }

        /// <summary>Pushes an event to every connected phone.</summary>
        public void Push(string name, object data)
        {
            Session[] sessions;
            lock (_sessions)
                sessions = _sessions.Where(s => s.Connected).ToArray();
            foreach (var session in sessions)
                session.Push(name, data);
        }

        /// <summary>The player goes away: it tells the connected phones, then stops.</summary>
        public void Dispose()
        {
            Push("disconnect", new { });
            Session[] sessions;
            lock (_sessions)
                sessions = _sessions.ToArray();
            foreach (var session in sessions)
                session.Dispose();
            _control?.Dispose();
            _http?.Dispose();
            _discovery?.Dispose();
            _clock?.Dispose();
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RequestAttribute : Attribute
    {
        public RequestAttribute(string name) => Name = name;
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HttpAttribute : Attribute
    {
        public HttpAttribute(string segment) => Segment = segment;
        public string Segment { get; }
    }

    /// <summary>A request the player refuses; its message goes back as the error.</summary>
    public class DeviceException : Exception
    {
        public DeviceException(string message) : base(message)
        {
        }
    }
}
