// Stand-in for UNAVCO's teqc (RINEX quality checker), which can't be had here. It does the one
// check BRIDAVAN asks for: the metadata of a RINEX 2 observation header.
// Usage: teqc ++out OUT +meta RINEX  ->  exit 0 when the header is complete, 1 otherwise
using System;
using System.Collections.Generic;
using System.IO;

internal static class Teqc
{
    private static int Main(string[] args)
    {
        string output = null;
        string rinex = null;
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "++out") output = args[i + 1];
            if (args[i] == "+meta") rinex = args[i + 1];
        }
        try
        {
            // Header lines hold their value in columns 1-60 and their label from column 61.
            Dictionary<string, string> header = new Dictionary<string, string>();
            foreach (string line in File.ReadLines(rinex))
            {
                if (line.Length <= 60)
                    continue;
                string label = line.Substring(60).Trim();
                if (!header.ContainsKey(label))
                    header[label] = line.Substring(0, 60);
                if (label == "END OF HEADER")
                    break;
            }
            string versionType = Field(header, "RINEX VERSION / TYPE");
            string version = versionType.Length >= 9 ? versionType.Substring(0, 9).Trim() : "";
            File.WriteAllLines(output, new[]
            {
                "filename:          " + Path.GetFileName(rinex),
                "RINEX version:     " + version,
                "station name:      " + Field(header, "MARKER NAME").Trim(),
                "time of first obs: " + Field(header, "TIME OF FIRST OBS").Trim(),
                "time of last obs:  " + Field(header, "TIME OF LAST OBS").Trim()
            });
            bool observation = versionType.Length > 20 && versionType[20] == 'O';
            return version.StartsWith("2") && observation && header.ContainsKey("END OF HEADER") ? 0 : 1;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 2;
        }
    }

    private static string Field(Dictionary<string, string> header, string label)
    {
        string value;
        return header.TryGetValue(label, out value) ? value : "";
    }
}
