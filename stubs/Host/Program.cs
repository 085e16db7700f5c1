// Stands in for the Android head's entry point (MainActivity.OnCreate): starts the host and reads a
// person's commands, one a line, from standard input until "quit" or the end of input.
using System;

namespace TorreLor.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            TextHost host;
            try { host = TextHost.Start(args, Console.Out); }
            catch (ArgumentException e) { Console.Error.WriteLine(e.Message); return 2; }
            Console.Write(host.FirstScreen);
            var echo = Console.IsInputRedirected;
            while (true)
            {
                if (!echo) Console.Write("> ");
                var line = Console.ReadLine();
                if (line == null) break;
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (echo) Console.WriteLine("> " + line);
                if (line == "quit") break;
                Console.Write(host.Run(line));
            }
            host.Dispose();
            return 0;
        }
    }
}
