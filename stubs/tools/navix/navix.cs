// Plain stand-in for navix (GNSS position engine), which can't be had here: no position is
// computed. It reads the configuration and writes out.xpf beside it.
// Usage: navix CONFIG
using System;
using System.IO;

internal static class Navix
{
    private static int Main(string[] args)
    {
        if (args.Length < 1 || !File.Exists(args[0]))
        {
            Console.Error.WriteLine("navix: configuration not found");
            return 1;
        }
        string folder = Path.GetDirectoryName(Path.GetFullPath(args[0]));
        File.WriteAllText(Path.Combine(folder, "out.xpf"), File.ReadAllText(args[0]));
        return 0;
    }
}
