// Plain stand-in for sbf2rinv3 (SBF to RINEX 3 converter), which can't be had here. It writes
// OUT from IN.
// Usage: sbf2rinv3 IN OUT
using System;
using System.IO;

internal static class Sbf2Rinv3
{
    private static int Main(string[] args)
    {
        if (args.Length < 2 || !File.Exists(args[0]))
        {
            Console.Error.WriteLine("sbf2rinv3: input not found");
            return 1;
        }
        File.Copy(args[0], args[1], true);
        return 0;
    }
}
