// Stand-in for the phone: the start. Launches the app and reads the user's commands from standard input.
using System;
using System.IO;

namespace A1207.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = "data";
            string gauges = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                    data = args[++i];
                else if (args[i] == "--gauges" && i + 1 < args.Length)
                    gauges = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: Host [--data DIR] [--gauges FILE]");
                    return 2;
                }
            }
            var phone = new PhoneHost(data, gauges);
            phone.Start();
            Console.Write(phone.Output());
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line.Trim());
                Console.Write(phone.Run(line));
                if (phone.Quitted)
                    return 0;
            }
            Console.Write(phone.Run("quit"));
            return 0;
        }
    }
}
