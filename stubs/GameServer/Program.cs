// Stands in for the game's online server: runs GameServer as a console program until Ctrl+C.
using System;
using System.Threading;

internal static class Program
{
    private static int Main(string[] args)
    {
        int port = 8080;
        string text = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
        if (!string.IsNullOrEmpty(text) && !int.TryParse(text, out port))
        {
            Console.Error.WriteLine("Bad port: " + text);
            return 1;
        }

        GameServer server = new GameServer();
        server.Start(port);
        Console.WriteLine("Game server listening on http://127.0.0.1:" + port + "/api/ (Ctrl+C stops it)");

        ManualResetEventSlim stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (sender, e) =>
        {
            e.Cancel = true;
            stop.Set();
        };
        stop.Wait();
        server.Stop();
        return 0;
    }
}
