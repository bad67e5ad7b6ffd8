// Stand-in for the player device (a "Talvora" network music player). It plays one player on this
// machine: discovery on UDP 15112. Options: --name, --model, --version, --address (127.0.0.1).
using System;
using System.Threading;
using TalvoraDevice;

var options = DeviceOptions.Parse(args);
using var discovery = new Discovery(options);
Console.WriteLine($"player {options.Name} ({options.Model}, {options.Version}) at {options.Address}; Ctrl+C stops it");
var stopped = new ManualResetEventSlim();
Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
stopped.Wait();
