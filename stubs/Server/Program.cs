// Stand-in for the app's backend (app.tileplanner.example): the console entry, `--port N --data DIR [--public URL]`, runs until killed.
using System;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string data = null;
            string publicBase = StubServer.DefaultPublicBase;
            for (int i = 0; i < args.Length; i++)
            {
                string next = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port": int.TryParse(next, out port); i++; break;
                    case "--data": data = next; i++; break;
                    case "--public": publicBase = next; i++; break;
                    default:
                        Console.Error.WriteLine("unknown argument: " + args[i]);
                        return Usage();
                }
            }
            if (port <= 0 || port > 65535 || string.IsNullOrEmpty(data)) return Usage();

            StubServer.Start(port, data, publicBase);
            // Runs until the process is killed; Ctrl+C or a closed stdin are not reasons to stop.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        static int Usage()
        {
            Console.Error.WriteLine("usage: Server --port N --data DIR [--public URL]");
            return 2;
        }
    }
}
