// Plain stand-in for Septentrio's rin2sbf (RINEX to SBF converter), which can't be had here.
// It checks that every input exists and writes OUT from the inputs, one after the other.
// Usage: rin2sbf -f IN [-f IN ...] -o OUT
using System;
using System.Collections.Generic;
using System.IO;

internal static class Rin2Sbf
{
    private static int Main(string[] args)
    {
        List<string> inputs = new List<string>();
        string output = null;
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "-f") inputs.Add(args[i + 1]);
            if (args[i] == "-o") output = args[i + 1];
        }
        string missing = inputs.Find(f => !File.Exists(f));
        if (inputs.Count == 0 || missing != null || string.IsNullOrEmpty(output))
        {
            Console.Error.WriteLine("rin2sbf: missing input " + missing);
            return 1;
        }
        using (Stream target = File.Create(output))
        {
            foreach (string input in inputs)
            {
                using (Stream source = File.OpenRead(input))
                    source.CopyTo(target);
            }
        }
        return 0;
    }
}
