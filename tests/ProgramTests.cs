/*
 * Runs BRIDAVAN_CMD.exe end to end through LocalServers.Run, against the servers of the "servers"
 * collection fixture, which xUnit starts once and hands to every test in the collection. Each test
 * writes its parameters as XML elements, usually with a fresh temporary outPath written the
 * Windows way by Win. It then checks the printed log and, for full runs, the output folder and the
 * XML report. Tests that need another servers.xml or stations.xml get their own copy of the
 * application from CopyApp, so the fixture's AppDir is never changed.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BRIDAVAN_Entity;
using Xunit;

/// <summary>
/// BRIDAVAN_CMD.exe run as a user runs it, against the local servers.
/// </summary>
[Collection("servers")]
public class ProgramTests
{
    /// <summary>
    /// One hour on 15 March 2024, which is day 075 of the year, so every expected file name carries
    /// 075.
    /// </summary>
    private const string Dates = "<startDate>2024-03-15 00:00:00</startDate><endDate>2024-03-15 00:59:59</endDate>";
    /// <summary>
    /// The Rinex folder expected in station mode, in the ordinal order Names returns, so the
    /// uppercase CAS0 name comes before the lowercase ones.
    /// </summary>
    private static readonly string[] Rinex =
    {
        "CAS0MGXRAP_20240750000_01D_01D_DCB.BIA", "abcd0750.24o", "abcd0750.24o.teqc.txt", "brdc0750.24g", "brdc0750.24n",
        "efgh075a.24o", "efgh075a.24o.teqc.txt", "efgh075b.24o", "efgh075b.24o.teqc.txt", "efgh075c.24o", "efgh075c.24o.teqc.txt",
        "igs23055.clk", "igs23055.sp3"
    };

    private readonly LocalServers Servers;

    public ProgramTests(LocalServers servers)
    {
        Servers = servers;
    }

    /// <summary>
    /// Takes files and folders alike by name only, sorted ordinally, so comparisons with fixed
    /// arrays depend neither on culture nor on the order the file system returns.
    /// </summary>
    private static string[] Names(string folder)
    {
        return Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(n => n, System.StringComparer.Ordinal).ToArray();
    }

    private static Bridavan_Report Report(string outPath, string name)
    {
        using (StreamReader reader = new StreamReader(Path.Combine(outPath, name)))
            return (Bridavan_Report)new XmlSerializer(typeof(Bridavan_Report)).Deserialize(reader);
    }

    /// <summary>
    /// Both sample stations, ABCD by FTP (.Z Hatanaka file, at priority 1) and EFGH by HTTP (.gz,
    /// .zip and plain files), each with its SBF file and Successful in the report.
    /// </summary>
    private static void AssertBothStationsConverted(string outPath, string log)
    {
        // Exactly these three entries, so any extra output file or folder fails the test.
        Assert.Equal(new[] { "Rinex", "SBF", "bridavanReport.xml" }, Names(outPath));
        Assert.Equal(new[] { "abcd075.24_", "efgh075ac.24_" }, Names(Path.Combine(outPath, "SBF")));
        Bridavan_Report report = Report(outPath, "bridavanReport.xml");
        // Stations are compared as sorted id:Status:Path strings, so their order in the report
        // doesn't matter; the paths are relative and use backslashes.
        Assert.Equal(new[] { "ABCD:Successful:.\\SBF\\abcd075.24_", "EFGH:Successful:.\\SBF\\efgh075ac.24_" },
            report.Stations.Select(s => s.id + ":" + s.Status + ":" + s.Path).OrderBy(s => s).ToArray());
        Assert.Contains("[OK] SBF file of EFGH : creation complete", report.Logs);
        Assert.Contains("Process completed successfully", log);
    }

    [Fact]
    public void StationModeDownloadsEveryFileAndWritesTheReport()
    {
        string outPath = LocalServers.NewFolder();
        // ZZZZ is not in the database and must be skipped while ABCD and EFGH still run;
        // filesToRetain names sp3, clk and bias, whose files are in the expected Rinex list.
        string log = LocalServers.Run(Servers.AppDir, "<outPath>" + LocalServers.Win(outPath) + "</outPath><stations>ABCD;ZZZZ;EFGH</stations>" + Dates + "<filesToRetain>sp3;clk;bias</filesToRetain>");

        Assert.Contains("The station ZZZZ not found in the database", log);
        // This /archive failure is expected: the shared check still requires ABCD to be converted,
        // fetched from its priority 1 source.
        Assert.Contains("/archive/2024/075/abcd0750.24d.Z : failed", log);
        Assert.Equal(Rinex, Names(Path.Combine(outPath, "Rinex")));
        AssertBothStationsConverted(outPath, log);
    }

    [Fact]
    public void PositionModeTakesTheStationsWithinTheDistance()
    {
        string outPath = LocalServers.NewFolder();
        // 45°03'00"N is 45.05 degrees and 5.85 is already decimal; with distanceSearch 20, both
        // sample stations must be found.
        string log = LocalServers.Run(Servers.AppDir, "<outPath>" + LocalServers.Win(outPath) + "</outPath><coordinate><latitude>45°03'00\"N</latitude><longitude>5.85</longitude></coordinate><distanceSearch>20</distanceSearch>" + Dates);

        Assert.Contains(" 2 station(s) found", log);
        AssertBothStationsConverted(outPath, log);
    }

    [Fact]
    public void PositionModeWithAnUnreadableCoordinateFindsNoStation()
    {
        // 'north' can't be read as a coordinate, so the log must show both the format error and
        // that no station was detected.
        string log = LocalServers.Run(Servers.AppDir, "<outPath>" + LocalServers.Win(LocalServers.NewFolder()) + "</outPath><coordinate><latitude>north</latitude><longitude>5.85</longitude></coordinate>" + Dates);

        Assert.Contains("Error on the coordinates format", log);
        Assert.Contains("No Station detected", log);
    }

    [Fact]
    public void SurveyModeTakesTheDatesAndStationsFromTheSbfTrack()
    {
        string outPath = LocalServers.NewFolder();
        // Only outPath and sbfPath are given, so the dates and stations must come from the track
        // in track.sbf.
        string log = LocalServers.Run(Servers.AppDir, "<outPath>" + LocalServers.Win(outPath) + "</outPath><sbfPath>" + LocalServers.Win(Path.Combine(LocalServers.Data, "track.sbf")) + "</sbfPath>");

        Assert.Contains(" 2 station(s) found", log);
        AssertBothStationsConverted(outPath, log);
    }

    [Fact]
    public void IxgnssModeWritesTheObsFilesProductsAndReport()
    {
        string outPath = LocalServers.NewFolder();
        // iXGNSS mode reads its track from a CSV file and writes an iXGNSS folder and its own
        // report file, with Success rather than Successful as the station status.
        string log = LocalServers.Run(Servers.AppDir, "<outPath>" + LocalServers.Win(outPath) + "</outPath><sbfPath>" + LocalServers.Win(Path.Combine(LocalServers.Data, "track.csv")) + "</sbfPath><iXGNSS>true</iXGNSS>");

        Assert.Equal(new[] { "CAS0MGXRAP_20240750000_01D_01D_DCB.BIA", "abcd075.obs", "efgh075ac.obs", "igs23055.clk", "igs23055.sp3" }, Names(Path.Combine(outPath, "iXGNSS")));
        Bridavan_Report report = Report(outPath, "bridavanReport_iXGNSS.xml");
        Assert.Equal(new[] { "ABCD:Success:.\\iXGNSS\\abcd075.obs", "EFGH:Success:.\\iXGNSS\\efgh075ac.obs" },
            report.Stations.Select(s => s.id + ":" + s.Status + ":" + s.Path).OrderBy(s => s).ToArray());
        Assert.Equal(".\\iXGNSS\\igs23055.sp3", report.Ephemeris.Single().Path);
        Assert.Equal(".\\iXGNSS\\igs23055.clk", report.Clock.Single().Path);
        Assert.Equal(".\\iXGNSS\\CAS0MGXRAP_20240750000_01D_01D_DCB.BIA", report.Bias.Single().Path);
        Assert.Contains("iXGNSS file : EFGH -> creation complete", log);
    }

    [Fact]
    public void GpsFileMissingAtOnePriorityIsFetchedFromTheNext()
    {
        // A separate application copy uses the fallback servers.xml, so the priority 0 brdc0759
        // file fails and the GPS file must come over HTTP at priority 1.
        string log = LocalServers.Run(Servers.CopyApp(null, Servers.GpsFallbackServersXml()), "<outPath>" + LocalServers.Win(LocalServers.NewFolder()) + "</outPath><stations>ABCD</stations>" + Dates);

        Assert.Contains("/brdc/2024/075/brdc0759.24n.Z : failed", log);
        Assert.Contains("http://127.0.0.1:" + Servers.HttpPort + "/brdc/2024/075/brdc0750.24n.Z : complete", log);
    }

    /// <summary>
    /// Each bad set of parameters must end the run with its [ERR] message before any database is
    /// loaded; null runs the program with no argument.
    /// </summary>
    [Theory]
    [InlineData(null, "BRIDAVAN_CMD + path of the xml configuration file")]
    [InlineData("<stations>ABCD</stations>" + Dates, "OutPath parameters are mandatory and the path must exist")]
    [InlineData("<outPath>/tmp</outPath><stations>ABCD</stations><sbfPath>track.sbf</sbfPath>" + Dates, "Please choose one mode")]
    [InlineData("<outPath>/tmp</outPath>", "Please define a mode")]
    [InlineData("<outPath>/tmp</outPath><stations>ABCD</stations><startDate>2024-03-15</startDate>", "Error, please define the StartDate and EndDate")]
    [InlineData("<outPath>/tmp</outPath><stations>ABCD</stations><startDate>someday</startDate><endDate>2024-03-15</endDate>", "Error in  date format of StartDate or EndDate")]
    public void BadParametersStopBeforeTheDatabases(string parameters, string message)
    {
        string log = LocalServers.Run(Servers.AppDir, parameters);

        Assert.Contains("[ERR] " + message, log);
        Assert.DoesNotContain("Loading Database", log);
    }

    [Fact]
    public void DatabaseBreakingItsSchemaStopsTheRun()
    {
        // Replacing latitude 45.0 with 'north' gives a stations.xml that must fail to load, so the
        // run stops before station mode starts.
        string stations = File.ReadAllText(Path.Combine(LocalServers.Bin, "stations.xml")).Replace("<latitude>45.0</latitude>", "<latitude>north</latitude>");
        string log = LocalServers.Run(Servers.CopyApp(stations), "<outPath>/tmp</outPath><stations>ABCD</stations>" + Dates);

        Assert.Contains("[ERR] Error loading databases", log);
        Assert.DoesNotContain("Station mode", log);
    }
}
