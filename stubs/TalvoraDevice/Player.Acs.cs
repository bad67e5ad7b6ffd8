// Stand-in for the player device: its link to an ACS unit (another stand-in started with
// --model ACS). It finds units as the phone does, by a discovery inquiry on the network (UDP 15112,
// answers to its own address on 15113), keeps the name and address of the unit it links to, and
// counts the link as connected while that unit answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace TalvoraDevice
{
    public sealed partial class Player
    {
        private const string AcsModel = "ACS";
        private static readonly TimeSpan SearchTime = TimeSpan.FromMilliseconds(500);

        private string _acsName;
        private IPAddress _acsAddress;

        [Request("acs.search")]
        private async Task<object> AcsSearch(Session session, JObject p) =>
            (await FindAcsUnitsAsync()).Keys.ToArray();

        [Request("acs.connect")]
        private async Task<object> AcsConnect(Session session, JObject p)
        {
            var name = (string)p["name"];
            if (!(await FindAcsUnitsAsync()).TryGetValue(name, out var address))
                return false;
            lock (Gate)
            {
                _acsName = name;
                _acsAddress = address;
            }
            Console.WriteLine($"{Options.Name} is linked to the ACS unit {name} at {address}");
            return true;
        }

        [Request("acs.reconnect")]
        private async Task<object> AcsReconnect(Session session, JObject p)
        {
            string name;
            lock (Gate)
                name = _acsName;
            if (name == null || !(await FindAcsUnitsAsync()).TryGetValue(name, out var address))
                return false;
            lock (Gate)
                _acsAddress = address;
            return true;
        }

        [Request("acs.disconnect")]
        private object AcsDisconnect(Session session, JObject p)
        {
            lock (Gate)
            {
                _acsName = null;
                _acsAddress = null;
            }
            return null;
        }

        [Request("acs.info")]
        private async Task<object> AcsInfo(Session session, JObject p)
        {
            string name;
            IPAddress address;
            lock (Gate)
            {
                name = _acsName;
                address = _acsAddress;
            }
            var connected = name != null && (await FindAcsUnitsAsync()).TryGetValue(name, out var found) && found.Equals(address);
            return new
            {
                name,
                connected,
                ip = address?.ToString(),
                mac = address == null ? null : MacAddressOf(address),
            };
        }

        /// <summary>The ACS units that answer a discovery inquiry, by name.</summary>
        private async Task<Dictionary<string, IPAddress>> FindAcsUnitsAsync()
        {
            using var udp = new UdpClient();
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.EnableBroadcast = true;
            udp.Client.Bind(new IPEndPoint(Options.Address, Discovery.ReplyPort));
            var inquiry = Encoding.ASCII.GetBytes($"HELLOINQUIRY:{Options.Name}");
            await udp.SendAsync(inquiry, inquiry.Length, new IPEndPoint(IPAddress.Broadcast, Discovery.InquiryPort));

            var units = new Dictionary<string, IPAddress>();
            using var stop = new CancellationTokenSource(SearchTime);
            while (true)
            {
                UdpReceiveResult received;
                try
                {
                    received = await udp.ReceiveAsync(stop.Token);
                }
                catch (OperationCanceledException)
                {
                    return units;
                }
                var reply = Encoding.ASCII.GetString(received.Buffer).Split(':');
                if (reply.Length >= 3 && reply[0] == "<<ACK>>" && reply[2] == AcsModel)
                    units[reply[1]] = received.RemoteEndPoint.Address;
            }
        }
    }
}
