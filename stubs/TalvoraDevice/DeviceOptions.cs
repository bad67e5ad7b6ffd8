// Stand-in for the player device (a "Talvora"): its command-line options.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace TalvoraDevice
{
    public class DeviceOptions
    {
        public string Name { get; set; } = "Talvora";
        public string Model { get; set; } = "W20";
        public string Version { get; set; } = "v3.01.011";
        public IPAddress Address { get; set; } = IPAddress.Loopback;
        public int Port { get; set; } = 12019;
        public int HttpPort { get; set; } = 80;
        /// <summary>The folder its start data comes from: library.json, streaming.json, settings.json.</summary>
        public string DataFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "data");
        /// <summary>Streaming accounts logged in from the start, each SERVICE:USER:PASSWORD (the app has no login page for internet radio).</summary>
        public List<string> Logins { get; } = new List<string>();

        public static DeviceOptions Parse(string[] args)
        {
            var options = new DeviceOptions();
            for (var i = 0; i < args.Length; i += 2)
            {
                if (i + 1 >= args.Length)
                    throw new ArgumentException($"{args[i]} wants a value");
                var value = args[i + 1];
                switch (args[i])
                {
                    case "--name": options.Name = value; break;
                    case "--model": options.Model = value; break;
                    case "--version": options.Version = value; break;
                    case "--address": options.Address = IPAddress.Parse(value); break;
                    case "--port": options.Port = int.Parse(value); break;
                    case "--http-port": options.HttpPort = int.Parse(value); break;
                    case "--data": options.DataFolder = value; break;
                    case "--login": options.Logins.Add(value); break;
                    default: throw new ArgumentException($"unknown option {args[i]}");
                }
            }
            return options;
        }
    }
}
