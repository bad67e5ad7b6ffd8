using System;
using Anyoung;

// Searches the local network for players and prints them.
// Usage: dotnet run --project 001_Anyoung/example [-- [--exclude MODEL]... [--only MODEL]...]
var option = new SearchOption();
for (var i = 0; i + 1 < args.Length; i += 2)
{
	switch (args[i])
	{
		case "--exclude": option.Excluded.Add(args[i + 1]); break;
		case "--only": option.Exclusive.Add(args[i + 1]); break;
		default: Console.Error.WriteLine($"unknown option {args[i]}"); return 2;
	}
}

var browser = new AnyoungBrowser();
browser.TalvoraFound += (sender, e) => Console.WriteLine($"found {e.Talvora}");
var players = await browser.SearchAsync(option);
Console.WriteLine($"{players.Count} player(s):");
foreach (var player in players)
	Console.WriteLine($"  {player.Name}  model {player.ModelCode}  version {player.Version}  at {player.IPAddress}");
return 0;
