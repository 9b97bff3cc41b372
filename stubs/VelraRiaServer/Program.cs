// Stand-in for the VelraRia video server: the console program. See VelraRiaServer.cs.
using System.Globalization;

var options = new Dictionary<string, string>();
for (var i = 0; i + 1 < args.Length; i += 2)
{
    options[args[i].TrimStart('-')] = args[i + 1];
}

string Option(string name, string defaultValue) => options.TryGetValue(name, out var value) ? value : defaultValue;

var port = int.Parse(Option("port", "8090"));
DateTime? archiveStart = options.TryGetValue("archive-start", out var startText)
    ? DateTime.ParseExact(startText, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture)
    : null;
using var server = new VelraRiaServer.VelraRiaServer(port, Option("login", "root"), Option("password", "Brirarel"),
    Option("config", Path.Combine(AppContext.BaseDirectory, "configuration.xml")), archiveStart);
server.Start();
Console.WriteLine($"VelraRia server stand-in on http://127.0.0.1:{port}/");
Console.WriteLine("commands: event <channel number or Id> <event Id> [plate] | stream <channel> Active|Lost");

string? line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        if (words.Length >= 3 && words[0] == "event")
            server.SendEvent(words[1], Guid.Parse(words[2]), words.Length > 3 ? words[3] : null);
        else if (words.Length == 3 && words[0] == "stream" && (words[2] == "Active" || words[2] == "Lost"))
            server.SetStreamState(words[1], words[2]);
        else if (words.Length > 0)
            Console.WriteLine("usage: event <channel number or Id> <event Id> [plate] | stream <channel> Active|Lost");
    }
    catch (Exception ex)
    {
        Console.WriteLine($"error: {ex.Message}");
    }
}

// Without a console input the server goes on until it is stopped.
Thread.Sleep(Timeout.Infinite);
