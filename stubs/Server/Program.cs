// Entry of the game's server stand-in: port from RT_PORT (default 8443), data/ beside the executable.
using System;
using System.IO;
using System.Threading;

static class Program
{
    static void Main()
    {
        string port = Environment.GetEnvironmentVariable("RT_PORT");
        GameServer.Start(string.IsNullOrEmpty(port) ? 8443 : int.Parse(port), Path.Combine(AppContext.BaseDirectory, "data"));
        Thread.Sleep(Timeout.Infinite);
    }
}
