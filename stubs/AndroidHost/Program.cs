// The host as a console program: starts the app, prints its screen, then runs the commands read
// one a line from standard input and prints the screen after each, until "quit" or the input ends.
// Options: --ssid NAME (Home), --ip ADDRESS (127.0.0.1), --no-wifi, --32bit, --files FOLDER (the
// app's files folder, where it keeps its data; conductor-files in the temp folder by default).
using System;
using Android.App;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = new HostSettings();
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--ssid":
                        settings.Ssid = args[++i];
                        break;
                    case "--ip":
                        settings.IpAddress = args[++i];
                        break;
                    case "--no-wifi":
                        settings.WifiOn = false;
                        break;
                    case "--32bit":
                        settings.Is64Bit = false;
                        break;
                    case "--files":
                        settings.FilesDir = System.IO.Path.GetFullPath(args[++i]);
                        break;
                    default:
                        Console.Error.WriteLine($"unknown option {args[i]}");
                        return 2;
                }
            }

            var host = new AppHost(settings);
            Console.WriteLine(host.Start());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line == "quit")
                {
                    break;
                }
                Console.WriteLine("> " + line);
                Console.WriteLine(host.Run(line));
            }
            return 0;
        }
    }
}
