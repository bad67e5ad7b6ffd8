// Stand-in for the player device (a "Talvora" network music player). It plays one player on this
// machine: discovery on UDP 15112, its control protocol on --port and its files on --http-port.
// Options: --name, --model, --version, --address (127.0.0.1), --port (12019), --http-port (80),
// --data (its data folder; the one beside it by default), --login SERVICE:USER:PASSWORD (a streaming
// account logged in from the start; as often as wanted).
using System;
using System.Threading;
using TalvoraDevice;

var options = DeviceOptions.Parse(args);
using var player = new Player(options).Start();
Console.WriteLine($"player {options.Name} ({options.Model}, {options.Version}) at {options.Address}:{options.Port}, files on {options.HttpPort}; Ctrl+C stops it");
var stopped = new ManualResetEventSlim();
Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
stopped.Wait();
