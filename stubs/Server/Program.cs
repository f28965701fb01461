// Stand-in of the application server: the command line around AppServer.
using System;
using System.IO;
using System.Threading;

namespace ServerStandIn
{
    public static class Program
    {
        /// <summary>
        /// Usage: Server [--port N] [--documents DIR] [--no-stdin]. Port 0 (the default) picks a
        /// free one. Runs until killed, or until standard input closes when it is a pipe or a
        /// terminal (a /dev/null or closed stdin, as under CI, is not watched).
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 0;
            string documents = null;
            bool watchStdin = true;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = int.Parse(args[++i]);
                }
                else if (args[i] == "--documents" && i + 1 < args.Length)
                {
                    documents = args[++i];
                }
                else if (args[i] == "--no-stdin")
                {
                    watchStdin = false;
                }
                else
                {
                    Console.Error.WriteLine("usage: Server [--port N] [--documents DIR] [--no-stdin]");
                    return 2;
                }
            }
            using (AppServer server = new AppServer(port, documents))
            {
                server.Logged += line =>
                {
                    Console.Out.WriteLine(line);
                    Console.Out.Flush();
                };
                server.Start();
                Console.Out.WriteLine("listening " + server.BaseUri);
                Console.Out.Flush();
                if (watchStdin && StdinIsLive())
                {
                    while (Console.In.ReadLine() != null)
                    {
                    }
                }
                else
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            return 0;
        }

        private static bool StdinIsLive()
        {
            if (!OperatingSystem.IsLinux())
            {
                return true;
            }
            string target = new FileInfo("/proc/self/fd/0").LinkTarget;
            return target != null && (target.StartsWith("pipe:") || target.StartsWith("socket:") || target.StartsWith("/dev/pts") || target.StartsWith("/dev/tty"));
        }
    }
}
