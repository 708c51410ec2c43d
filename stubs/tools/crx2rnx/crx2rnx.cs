// Plain stand-in for crx2rnx (Hatanaka decompression), which can't be had here: the compact
// decoding is not rebuilt. It writes FILE.yyo beside FILE.yyd with the CRINEX lines left out.
// Usage: crx2rnx FILE.yyd -f
using System;
using System.IO;
using System.Linq;

internal static class Crx2Rnx
{
    private static int Main(string[] args)
    {
        string compact = args[0];
        if (!File.Exists(compact))
        {
            Console.Error.WriteLine("crx2rnx: " + compact + " not found");
            return 1;
        }
        string rinex = compact.Remove(compact.Length - 1) + "o";
        File.WriteAllLines(rinex, File.ReadAllLines(compact).Where(l => !(l.Length > 60 && l.Substring(60).StartsWith("CRINEX"))));
        return 0;
    }
}
