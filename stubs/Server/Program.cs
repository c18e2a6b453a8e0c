// Stand-in for the program's back-end server: serves the client on this machine until stopped.
using System;
using System.Threading;

namespace LanvaNo.StubServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://localhost:8765/";
            using var server = new StubServer(prefix);
            server.Start();
            Console.WriteLine("Stand-in server listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
