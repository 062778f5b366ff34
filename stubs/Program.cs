// Starts the stand-ins: the master server stand-in, and a game server stand-in for each server of
// the data file, on the server's hostport + 2, where the launcher queries it.
// Usage: dotnet run --project stubs [data file, default servers.txt] [master port, default 28900]
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Stubs;

string file=args.Length>0 ? args[0] : Path.Combine(AppContext.BaseDirectory,"servers.txt");
int masterPort=args.Length>1 ? int.Parse(args[1]) : 28900;

var servers=File.ReadAllLines(file).Where(line => line.StartsWith('\\')).Select(GameServerStub.Parse).ToList();
foreach(var server in servers) {
    int port=int.Parse(server["hostport"])+2;
    new GameServerStub(port,server);
    Console.WriteLine($"game server stand-in \"{server["hostname"]}\" answers on 127.0.0.1:{port}");
}
new MasterServerStub(masterPort,servers);
Console.WriteLine($"master server stand-in listens on 127.0.0.1:{masterPort}; Ctrl+C stops");
Thread.Sleep(Timeout.Infinite);
