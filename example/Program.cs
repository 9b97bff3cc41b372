using System;
using System.Linq;
using Brirarel.Example;

// The start: the host platform's part for one recorder. Arguments: host restPort rtspPort login password [--archive-only]
var archiveOnly = args.Contains("--archive-only");
var values = args.Where(x => x != "--archive-only").ToArray();
if (values.Length != 5 || !int.TryParse(values[1], out var restPort) || !int.TryParse(values[2], out var rtspPort))
{
    Console.WriteLine("usage: Brirarel.Example <host> <restPort> <rtspPort> <login> <password> [--archive-only]");
    return 1;
}

var host = await ExampleHost.StartAsync(values[0], restPort, rtspPort, values[3], values[4], archiveOnly);
Console.WriteLine(ExampleHost.Usage);
string line;
while ((line = Console.ReadLine()) != null && await host.ExecuteAsync(line))
{
}
if (line == null)
{
    await host.StopAsync();
}
return 0;
