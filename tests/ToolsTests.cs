/*
 * Calls the Tools library directly, the way the program calls it, on files from data/server or on
 * files written into a fresh folder from LocalServers.NewFolder. Some paths go through
 * LocalServers.Win because the library builds Windows paths. External programs are judged by their
 * exit code and the files they write. SbfBlock builds the binary input for the bin2asc test, and
 * no test depends on another or on the servers fixture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BRIDAVAN_Entity;
using Tools;
using Xunit;

/// <summary>
/// The tools of the Tools library as the program calls them: archives, external programs (their stand-ins next to
/// Tools.dll), coordinates, file names and RINEX headers.
/// </summary>
public class ToolsTests
{
    private static readonly string Rinex = Path.Combine(LocalServers.Data, "server", "rinex", "2024", "075");

    [Fact]
    public void ExtractDataReadsCompressGzipAndZip()
    {
        // The output folder is passed in Windows form with a trailing backslash, and each
        // extracted path comes back as that prefix plus the file name.
        string folder = LocalServers.Win(LocalServers.NewFolder()) + "\\";
        string compressed;
        // Used as a stream, ExtractData gives the decompressed text of the .Z file: a compact
        // RINEX header naming ABCD.
        using (StreamReader reader = new StreamReader(new ExtractData(File.OpenRead(Path.Combine(Rinex, "abcd0750.24d.Z")))))
            compressed = reader.ReadToEnd();
        // Gunzip_File writes the file without its .gz suffix, and Unzip_File returns the extracted
        // paths as a list.
        string gzip = ExtractData.Gunzip_File(new Item_Info { FullName = Path.Combine(Rinex, "efgh075a.24o.gz"), Name = "efgh075a.24o.gz" }, folder);
        List<string> zip = ExtractData.Unzip_File(new Item_Info { FullName = Path.Combine(Rinex, "efgh075b.zip"), Name = "efgh075b.zip" }, folder);

        Assert.StartsWith("1.0                 COMPACT RINEX FORMAT", compressed);
        Assert.Contains("ABCD", compressed);
        Assert.Equal(folder + "efgh075a.24o", gzip);
        Assert.Contains("END OF HEADER", File.ReadAllText(gzip));
        Assert.Equal(new[] { folder + "efgh075b.24o" }, zip);
        Assert.Contains("EFGH", File.ReadAllText(zip[0]));
    }

    /// <summary>
    /// Returns a zero-filled block with the '$@' sync bytes. It sets the number with 2 in bits 13
    /// to 15 at offset 4, the length at 6, the time of week in milliseconds at 8 and 2305 at 12.
    /// Latitude and longitude go in radians at 16 and 24, height at 32 and undulation at 40, all in
    /// BitConverter's machine byte order.
    /// </summary>
    private static byte[] SbfBlock(int number, int length, uint towMs, double latDeg, double lonDeg, double height, float undulation)
    {
        byte[] block = new byte[length];
        block[0] = (byte)'$';
        block[1] = (byte)'@';
        BitConverter.GetBytes((ushort)(number | 2 << 13)).CopyTo(block, 4);
        BitConverter.GetBytes((ushort)length).CopyTo(block, 6);
        BitConverter.GetBytes(towMs).CopyTo(block, 8);
        BitConverter.GetBytes((ushort)2305).CopyTo(block, 12);
        BitConverter.GetBytes(latDeg * Math.PI / 180).CopyTo(block, 16);
        BitConverter.GetBytes(lonDeg * Math.PI / 180).CopyTo(block, 24);
        BitConverter.GetBytes(height).CopyTo(block, 32);
        BitConverter.GetBytes(undulation).CopyTo(block, 40);
        return block;
    }

    [Fact]
    public void Bin2AscOutputGivesTheTrackCoordinatesAndDates()
    {
        // A folder with a space: both paths reach bin2asc quoted.
        string folder = Path.Combine(LocalServers.NewFolder(), "survey 1");
        Directory.CreateDirectory(folder);
        string sbf = Path.Combine(folder, "track.sbf");
        double doNotUse = -2e10;
        // 468000000, 471600000 and 475200000 ms are 5 days plus 10, 11 and 12 hours; the 4006
        // block sits between them, and the last block carries -2e10 for its position.
        File.WriteAllBytes(sbf, SbfBlock(4007, 96, 468000000, 45.05, 5.85, 300, 50)
            .Concat(SbfBlock(4006, 88, 469000000, 10, 10, 10, 10))
            .Concat(SbfBlock(4007, 96, 471600000, 45.06, 5.86, 310, 50))
            .Concat(SbfBlock(4007, 96, 475200000, doNotUse, doNotUse, doNotUse, 50)).ToArray());

        Assert.Equal(0, Tools_BRIDAVAN.LaunchBin2Asc(LocalServers.Win(sbf), LocalServers.Win(folder) + "\\"));
        DateTime start = DateTime.MinValue, end = DateTime.MinValue;
        List<Coordinate> track = Tools_BRIDAVAN.GetCoordinatesInfo(Path.Combine(folder, "ASC", "track.sbf_SBF_PVTGeodetic2.txt"), ref start, ref end);

        // Only the two 4007 blocks with real positions form the track, with height minus
        // undulation: 300 - 50 = 250 and 310 - 50 = 260.
        Assert.Equal(new[] { "45.05000 5.85000 250.00", "45.06000 5.86000 260.00" }, track.Select(c => c.Latitude.ToString("F5") + " " + c.Longitude.ToString("F5") + " " + c.Height.ToString("F2")).ToArray());
        // The dates still cover every 4007 block: 10:00 from the first one, and 12:00 from the
        // -2e10 block that the track leaves out.
        Assert.Equal(new DateTime(2024, 3, 15, 10, 0, 0), start);
        Assert.Equal(new DateTime(2024, 3, 15, 12, 0, 0), end);
    }

    [Fact]
    public void TeqcAcceptsOnlyACompleteRinex2ObservationHeader()
    {
        string folder = LocalServers.NewFolder();
        string good = Path.Combine(Rinex, "efgh075c.24o");
        string broken = Path.Combine(folder, "broken.24o");
        // Keeping only the first five lines of a good file leaves an incomplete header, which must
        // give a nonzero exit code.
        File.WriteAllLines(broken, File.ReadAllLines(good).Take(5));

        Assert.Equal(0, Tools_BRIDAVAN.LaunchTeqc(good, Path.Combine(folder, "good.txt")));
        Assert.Contains("station name:      EFGH", File.ReadAllText(Path.Combine(folder, "good.txt")));
        Assert.NotEqual(0, Tools_BRIDAVAN.LaunchTeqc(broken, Path.Combine(folder, "broken.txt")));
    }

    [Theory]
    [InlineData("45.5", 45.5)]
    [InlineData("45,5", 45.5)]
    [InlineData("45°30'36\"N", 45.51)]
    [InlineData("45°30'36\"S", -45.51)]
    [InlineData("5°30'00\"E", 5.5)]
    [InlineData("5°30'00\"W", -5.5)]
    [InlineData("45°30.6'N", 45.51)]
    [InlineData("45°30'N", 45.5)]
    [InlineData("45° 30'36\"N", 45.51)]
    [InlineData("0°30'36\"N", 0.51)]
    [InlineData("north", 300)]
    public void CoordinatesAreReadAsDecimalDegrees(string text, double degrees)
    {
        // Accepts a point or a comma as the decimal mark, or degrees, minutes and seconds with a
        // hemisphere letter. 45°30'36" is 45 + 30/60 + 36/3600 = 45.51, and S or W makes it
        // negative. Minutes may carry decimals, and unreadable text gives 300; values are compared
        // to six decimals.
        Assert.Equal(degrees, LatitudeLongitudeAdaptor.ConvLatLongHe2Dec(text), 6);
    }

    [Fact]
    public void UrlPathsAreBuiltHourByHourFromTheServerFormat()
    {
        Station station = new Station { id = "Abcd" };

        // Gives one path per hour from 22:00 to 00:30. {h} is a letter, w for 22, x for 23 and a
        // for 0. At midnight the day rolls from 076 to 077 and {wwww}{wd} from 23056 to 23060.
        Assert.Equal(new[] { "/abcd/ABCD/2024/24/076/w22/23056.Z", "/abcd/ABCD/2024/24/076/x23/23056.Z", "/abcd/ABCD/2024/24/077/a00/23060.Z" },
            Format.GetListUrlPath("{sta}/{STA}/{yyyy}/{yy}/{ddd}/{h}{hh}/{wwww}{wd}", new DateTime(2024, 3, 16, 22, 0, 0), new DateTime(2024, 3, 17, 0, 30, 0), station, ".Z"));
        // '%' separates formats that each give a path, and only the last one gets the extension;
        // 31 December 2024 is day 366, and equal start and end give a single hour.
        Assert.Equal(new[] { "/a/366n", "/b/366g.Z" },
            Format.GetListUrlPath("a/{ddd}n%/b/{ddd}g", new DateTime(2024, 12, 31, 0, 0, 0), new DateTime(2024, 12, 31, 0, 0, 0), station, ".Z"));
    }

    [Fact]
    public void SbfFileNameComesFromTheStationFiles()
    {
        // One file drops the character after the day number; two files join their session letters
        // k and m into km. A long name is lowercased and gets .sbf, and a path with forward
        // slashes gives an empty name.
        Assert.Equal("C:\\o\\SBF\\abcd075.24_", Format.DefineSbfFile(new List<string> { "C:\\o\\Rinex\\abcd0750.24o" }, "C:\\o\\SBF\\"));
        Assert.Equal("C:\\o\\SBF\\abcd075km.24_", Format.DefineSbfFile(new List<string> { "C:\\o\\Rinex\\abcd075k.24o", "C:\\o\\Rinex\\abcd075m.24o" }, "C:\\o\\SBF\\"));
        Assert.Equal("C:\\o\\SBF\\abcd00fra_r_20240750000_01d_30s_mo.sbf", Format.DefineSbfFile(new List<string> { "C:\\o\\Rinex\\ABCD00FRA_R_20240750000_01D_30S_MO.crx" }, "C:\\o\\SBF\\"));
        Assert.Equal("", Format.DefineSbfFile(new List<string> { "/o/Rinex/abcd0750.24o" }, "C:\\o\\SBF\\"));
    }

    [Fact]
    public void SignatureIsTheFirstBytesOfTheFile()
    {
        string tiny = Path.Combine(LocalServers.NewFolder(), "tiny");
        File.WriteAllBytes(tiny, new byte[] { 0x1F });

        // The first count bytes are compared as dash-separated hex, so the .gz file, which starts
        // 1F-8B-08, fails against 1F-9D.
        Assert.True(Tools_BRIDAVAN.CheckSignature(Path.Combine(Rinex, "abcd0750.24d.Z"), 2, "1F-9D"));
        Assert.True(Tools_BRIDAVAN.CheckSignature(Path.Combine(Rinex, "efgh075a.24o.gz"), 3, "1F-8B-08"));
        Assert.False(Tools_BRIDAVAN.CheckSignature(Path.Combine(Rinex, "efgh075a.24o.gz"), 2, "1F-9D"));
        // The one-byte file is shorter than the two bytes asked for, so the check gives false.
        Assert.False(Tools_BRIDAVAN.CheckSignature(tiny, 2, "1F-9D"));
    }

    [Fact]
    public void RinexTimesComeFromTheFirstAndLastObsLines()
    {
        string rinex = Path.Combine(LocalServers.NewFolder(), "abcd0750.24o");
        File.WriteAllText(rinex, "  2024     3    15     0     5    0.0000000     GPS         TIME OF FIRST OBS\r\n"
            + "  2024     3    15    23    59   30.0000000     GPS         TIME OF LAST OBS\r\n"
            + "                                                            END OF HEADER\r\n");
        DateTime start = DateTime.MinValue, end = DateTime.MinValue;

        Tools_BRIDAVAN.GetTimeInfo_ixgnss(rinex, ref start, ref end);

        Assert.Equal(new DateTime(2024, 3, 15, 0, 5, 0), start);
        // The 30.0 seconds of the last observation are not kept, so end is 23:59:00.
        Assert.Equal(new DateTime(2024, 3, 15, 23, 59, 0), end);
    }

    [Fact]
    public void NavixSppWritesItsConfigurationAndPositionFile()
    {
        string folder = LocalServers.NewFolder();
        string template = Path.Combine(folder, "template.ini");
        File.WriteAllText(template, "[Input]\r\nFilenameRoverObs rover.obs\r\nFilenameEphemeris a.sp3\r\nFilenameEphemeris b.sp3\r\nMode SPP\r\n");
        string output = Path.Combine(folder, "navix");
        string positionFile = null;

        Tools_BRIDAVAN.Launch_Navix_SPP("/data/abcd075.obs", new List<Item_Info> { new Item_Info { Name = "/data/igs23055.sp3" } }, template, output, Path.Combine(folder, "pop.udt"), ref positionFile);

        // The position file path is the output folder plus //outtxt.xpf, returned through the ref
        // parameter.
        Assert.Equal(output + "//outtxt.xpf", positionFile);
        // Lines are replaced in template order, so the one file given replaces only the first
        // ephemeris line and b.sp3 stays; the file ends with an empty line.
        Assert.Equal(new[] { "[Input]", "FilenameRoverObs /data/abcd075.obs", "FilenameEphemeris /data/igs23055.sp3", "FilenameEphemeris b.sp3", "Mode SPP", "" },
            File.ReadAllLines(output + "//navix_config_spp.ini"));
        Assert.True(File.Exists(positionFile));

        // More files than the template's entries: each gets a line, and the template's other lines stay.
        Tools_BRIDAVAN.Launch_Navix_SPP("/data/abcd075.obs", new List<Item_Info> { new Item_Info { Name = "1.sp3" }, new Item_Info { Name = "2.sp3" }, new Item_Info { Name = "3.sp3" } }, template, output, Path.Combine(folder, "pop.udt"), ref positionFile);

        // a.sp3 and b.sp3 are both gone, replaced by 1.sp3 to 3.sp3 in list order.
        Assert.Equal(new[] { "[Input]", "FilenameRoverObs /data/abcd075.obs", "FilenameEphemeris 1.sp3", "FilenameEphemeris 2.sp3", "FilenameEphemeris 3.sp3", "Mode SPP", "" },
            File.ReadAllLines(output + "//navix_config_spp.ini"));
    }
}
