// Stand-in for the game's servers: the console program that runs ServerHost on the settings' 127.0.0.1 ports.
using System;
using System.IO;
using System.Threading;

namespace Servers
{
    // dotnet run --project stubs/Servers -- [settings file] [folder]; run from the repository root for the defaults.
    static class Program
    {
        static void Main(string[] args)
        {
            string settings = args.Length > 0 ? args[0] : "src/Resources/Settings.txt";
            string folder = args.Length > 1 ? args[1] : "stubs/Servers/data";
            new ServerHost(Path.GetFullPath(settings), Path.GetFullPath(folder)).Start();
            Console.WriteLine("servers up: " + settings + ", " + folder);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
