// Stand-in for Septentrio's bin2asc (SBF to ASCII converter), which can't be had here. It does
// the one conversion BRIDAVAN asks for: the PVTGeodetic blocks of an SBF file written as
// PVTGeodetic2 text.
// Usage: bin2asc -f SBF ... -p FOLDER  ->  FOLDER\<SBF file name>_SBF_PVTGeodetic2.txt
using System;
using System.Globalization;
using System.IO;
using System.Text;

internal static class Bin2Asc
{
    private const int PVTGeodetic = 4007;
    private const double DoNotUse = -2e10;

    private static int Main(string[] args)
    {
        string sbf = null;
        string folder = null;
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "-f") sbf = args[i + 1];
            if (args[i] == "-p") folder = args[i + 1];
        }
        try
        {
            byte[] data = File.ReadAllBytes(sbf);
            string[] name = sbf.Split('\\', '/');
            StringBuilder text = new StringBuilder("TOW [s],WNc [w],Latitude [rad],Longitude [rad],Height [m],Undulation [m]\r\n");
            int pos = 0;
            while (pos + 8 <= data.Length)
            {
                // Block header: sync "$@", CRC u2, ID u2 (block number in the low 13 bits), Length u2
                int length = BitConverter.ToUInt16(data, pos + 6);
                if (data[pos] != '$' || data[pos + 1] != '@' || length < 8)
                {
                    pos++;
                    continue;
                }
                if ((BitConverter.ToUInt16(data, pos + 4) & 0x1FFF) == PVTGeodetic && pos + 44 <= data.Length)
                {
                    text.Append(Value(BitConverter.ToUInt32(data, pos + 8) / 1000.0)).Append(',')
                        .Append(BitConverter.ToUInt16(data, pos + 12)).Append(',')
                        .Append(Value(BitConverter.ToDouble(data, pos + 16))).Append(',')
                        .Append(Value(BitConverter.ToDouble(data, pos + 24))).Append(',')
                        .Append(Value(BitConverter.ToDouble(data, pos + 32))).Append(',')
                        .Append(Value(BitConverter.ToSingle(data, pos + 40))).Append("\r\n");
                }
                pos += length;
            }
            File.WriteAllText(folder + "\\" + name[name.Length - 1] + "_SBF_PVTGeodetic2.txt", text.ToString());
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }
    }

    private static string Value(double value)
    {
        return value == DoNotUse ? "" : value.ToString("R", CultureInfo.InvariantCulture);
    }
}
