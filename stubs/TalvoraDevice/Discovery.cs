// Stand-in for the player device: its discovery part. It listens for the phone's broadcast
// inquiry on UDP 15112 (with address reuse, so several stand-ins can run on one machine) and
// answers "<<ACK>>:NAME:MODEL:VERSION" to the asker's port 15113, from its own address.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace TalvoraDevice
{
    public sealed class Discovery : IDisposable
    {
        public const int InquiryPort = 15112;
        public const int ReplyPort = 15113;
        private const string Inquiry = "HELLOINQUIRY:";

        private readonly DeviceOptions _options;
        private readonly UdpClient _listener;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        public Discovery(DeviceOptions options)
        {
            _options = options;
            _listener = new UdpClient();
            _listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Client.Bind(new IPEndPoint(IPAddress.Any, InquiryPort));
            _ = ListenAsync();
        }

        private string Reply => $"<<ACK>>:{_options.Name}:{_options.Model}:{_options.Version}";

        private async Task ListenAsync()
        {
            while (!_stop.IsCancellationRequested)
            {
                UdpReceiveResult received;
                try
                {
                    received = await _listener.ReceiveAsync(_stop.Token);
                }
                catch (Exception) when (_stop.IsCancellationRequested)
                {
                    return;
                }
                if (!Encoding.ASCII.GetString(received.Buffer).StartsWith(Inquiry))
                    continue;
                using var sender = new UdpClient(new IPEndPoint(_options.Address, 0));
                var reply = Encoding.ASCII.GetBytes(Reply);
                await sender.SendAsync(reply, reply.Length, new IPEndPoint(received.RemoteEndPoint.Address, ReplyPort));
            }
        }

        public void Dispose()
        {
            _stop.Cancel();
            _listener.Dispose();
        }
    }
}
