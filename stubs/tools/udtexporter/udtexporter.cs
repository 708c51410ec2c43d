// Plain stand-in for udtexporter (navix output exporter), which can't be had here. It writes
// OUT from IN.
// Usage: udtexporter /t POPUDT IN OUT
using System;
using System.IO;

internal static class UdtExporter
{
    private static int Main(string[] args)
    {
        if (args.Length < 4 || !File.Exists(args[2]))
        {
            Console.Error.WriteLine("udtexporter: input not found");
            return 1;
        }
        File.Copy(args[2], args[3], true);
        return 0;
    }
}
