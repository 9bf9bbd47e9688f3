/*
 * The start: dotnet run --project example -- GAME_FOLDER [SECONDS] [--toolkit]. Starts the game
 * with the plugin, runs it for SECONDS (10 by default), saves GAME_FOLDER/screen.png and closes.
 */
using System.Globalization;
using EventList.Example;

if (args.Length is 0)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- GAME_FOLDER [SECONDS] [--toolkit]");
    return 2;
}

string gameFolder = args[0];
string? secondsText = args.Skip(1).FirstOrDefault(arg => arg is not "--toolkit");
double seconds = secondsText is null ? 10 : double.Parse(secondsText, CultureInfo.InvariantCulture);

await using Host host = await Host.Start(gameFolder, args.Contains("--toolkit"));
host.RunFrames(seconds);
await host.WebView.Screenshot(Path.Combine(gameFolder, "screen.png"));
return 0;
