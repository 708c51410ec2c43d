/*
 * Runs the FTP and HTTP clients, their per-file download threads and the Download class against
 * local servers supplied by the shared "servers" fixture. Each test writes into a fresh folder.
 * Completion events can arrive after Download has returned true, so results are gathered in a
 * BlockingCollection and waited for with a timeout. Line turns each completion into the same
 * status and path text the window would show.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using BRIDAVAN_Entity;
using Zalvalio;
using Xunit;

/// <summary>
/// The Zalvalio FTP client and the BRIDAVAN_MMI Download class against local servers.
/// </summary>
[Collection("servers")]
public class DownloadTests
{
    private readonly LocalServers Servers;

    /// <summary>
    /// xUnit passes in the fixture of the "servers" collection, which holds the server ports and
    /// data folders.
    /// </summary>
    public DownloadTests(LocalServers servers)
    {
        Servers = servers;
    }

    [Fact]
    public void FtpClientListsAndDeletes()
    {
        string folder = LocalServers.NewFolder();
        File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
        File.WriteAllText(Path.Combine(folder, "b.txt"), "b");
        int port = LocalServers.FreePort();
        // Starts a pyftpdlib server on a free port, with write access for one user over the new
        // folder.
        var server = LocalServers.StartPython("-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -u bridavan -P secret -d \"" + folder + "\"", port);
        try
        {
            FTPclient client = new FTPclient("127.0.0.1:" + port, "bridavan", "secret");
            List<string> messages = new List<string>();
            client.OnNewMessageReceived += (sender, e) => messages.Add(e.StatusMessage);

            // The names are sorted because the test does not rely on the server's listing order.
            Assert.Equal(new[] { "a.txt", "b.txt" }, client.ListDirectory("/").OrderBy(n => n).ToArray());
            Assert.True(client.FtpDelete("a.txt"));
            Assert.False(File.Exists(Path.Combine(folder, "a.txt")));
            // Deleting a file that is already gone returns false rather than throwing.
            Assert.False(client.FtpDelete("a.txt"));
            // A second client on the same server deletes independently of the first.
            Assert.True(new FTPclient("127.0.0.1:" + port, "bridavan", "secret").FtpDelete("b.txt"));
            Assert.Contains("List Directory", messages);
            Assert.Contains("Delete File", messages);
        }
        finally
        {
            // The server process is killed even when an assertion fails.
            server.Kill();
        }
    }

    /// <summary>
    /// Each file's completion as the window shows it: status and path.
    /// </summary>
    private static string Line(DownloadCompletedArgs e)
    {
        // Keeps the status up to its first colon, so "Error: Stop Request" gives "Error". Message
        // is read as a URI and only its path is kept, which makes the lines independent of host
        // and port.
        return e.DownloadStatus.Split(':')[0] + " : " + new Uri(e.Message).AbsolutePath;
    }

    [Fact]
    public void ClientsReplaceALongerLocalFileAndReportItOnceWritten()
    {
        // As in a process that has built no client yet.
        typeof(FTPclient).GetField("FTPDownload", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // If either private static field is renamed, GetField returns null and SetValue throws.
        typeof(HTTPclient).GetField("HTTPDownload", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        string outPath = LocalServers.NewFolder() + "/";
        string rinex = Path.Combine(LocalServers.Data, "server", "rinex", "2024", "075") + "/";
        // The local files are longer than the server's copies. Matching bytes afterwards shows
        // each file was replaced, not partly overwritten.
        File.WriteAllText(outPath + "abcd0750.24d.Z", new string('x', 5000));
        File.WriteAllText(outPath + "efgh075c.24o", new string('x', 5000));
        BlockingCollection<string> results = new BlockingCollection<string>();
        Action<DownloadCompletedArgs> check = e =>
        {
            string name = e.Message.Substring(e.Message.LastIndexOf('/') + 1);
            // An IOException is recorded as a line instead of thrown, so a file still being
            // written when the event fires fails the comparison below.
            try { results.Add(Line(e) + " " + File.ReadAllBytes(outPath + name).SequenceEqual(File.ReadAllBytes(rinex + name))); }
            catch (IOException ex) { results.Add(ex.Message); }
        };
        FTPclient ftp = new FTPclient("127.0.0.1:" + Servers.FtpPort, "anonymous", "");
        ftp.OnDownloadCompleted += (sender, e) => check(e);
        HTTPclient http = new HTTPclient("http://127.0.0.1:" + Servers.HttpPort, "anonymous", "");
        http.OnDownloadCompleted += (sender, e) => check(e);

        // Download returns once the transfer is under way. The files are reported later through
        // OnDownloadCompleted.
        Assert.True(ftp.Download("/rinex/2024/075/abcd0750.24d.Z", outPath, true, "", "ABCD", false, false));
        Assert.True(http.Download("/rinex/2024/075/efgh075c.24o", outPath, true, "", "EFGH", false));

        string[] lines = new string[2];
        // Each result gets up to 30 s. The two clients finish independently, so the lines are
        // sorted before comparing.
        Assert.True(results.TryTake(out lines[0], 30000) && results.TryTake(out lines[1], 30000));
        Assert.Equal(new[] { "Successful : /rinex/2024/075/abcd0750.24d.Z True", "Successful : /rinex/2024/075/efgh075c.24o True" }, lines.OrderBy(l => l));
    }

    [Fact]
    public void HttpClientSendsItsRequestsThroughTheGivenProxy()
    {
        // A proxy on this machine that answers one request with its request line.
        TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
        // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
        proxy.Start();
        new Thread(() =>
        {
            using (TcpClient client = proxy.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream);
                string request = reader.ReadLine();
                // Reads up to the blank line that ends the request headers.
                while (reader.ReadLine() != "") { }
                // Sends the request line back as the body, with Content-Length set to its ASCII
                // length.
                byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + request.Length + "\r\nConnection: close\r\n\r\n" + request);
                stream.Write(response, 0, response.Length);
            }
            proxy.Stop();
        }) { IsBackground = true }.Start();
        string address = "127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port;
        string outPath = LocalServers.NewFolder() + "/";
        BlockingCollection<string> results = new BlockingCollection<string>();
        // The .invalid host cannot resolve, so a successful download shows that the request went
        // through the proxy.
        HTTPclient http = new HTTPclient("http://bridavan.invalid", "anonymous", "");
        http.OnDownloadCompleted += (sender, e) => results.Add(e.DownloadStatus);

        Assert.True(http.Download("/pub/b.txt", outPath, true, address, "B", false));

        string status;
        Assert.True(results.TryTake(out status, 30000));
        Assert.Equal("Successful", status);
        // Going through a proxy, the request line names the absolute URI instead of just the path.
        Assert.Equal("GET http://bridavan.invalid/pub/b.txt HTTP/1.1", File.ReadAllText(outPath + "b.txt"));
    }

    [Fact]
    public void AStopDuringTheCopyEndsInFailureAndKeepsNoPartFile()
    {
        string outPath = LocalServers.NewFolder() + "/";
        List<string> results = new List<string>();
        FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create("ftp://127.0.0.1:" + Servers.FtpPort + "/rinex/2024/075/abcd0750.24d.Z");
        ftpRequest.Credentials = new NetworkCredential("anonymous", "");
        // A ThreadFTP is built straight from a request, without an FTPclient.
        ThreadFTP ftp = new ThreadFTP(new FileInfo(outPath), ftpRequest, "ABCD", true);
        // The "Download File" message comes as the copy starts.
        ftp.OnNewMessageReceived += (sender, e) => ftp.StopFTP = true;
        ftp.OnDownloadCompleted += (sender, e) => results.Add(e.DownloadStatus);
        ThreadHTTP http = new ThreadHTTP(new FileInfo(outPath), (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Servers.HttpPort + "/rinex/2024/075/efgh075c.24o"), "EFGH", true);
        http.OnNewMessageReceived += (sender, e) => http.StopHTTP = true;
        http.OnDownloadCompleted += (sender, e) => results.Add(e.DownloadStatus);

        // Perform runs on this thread, and results is read right after with no wait.
        ftp.Perform();
        http.Perform();

        Assert.Equal(new[] { "Error: Stop Request", "Error: Stop Request" }, results);
        // A stopped copy leaves no file behind, partial or whole.
        Assert.Empty(Directory.GetFiles(outPath));
    }

    [Fact]
    public void WindowDownloadTriesTheNextPriorityAndReportsEachFile()
    {
        string serversXml = Path.Combine(LocalServers.NewFolder(), "servers.xml");
        // No ephemeris file at any priority; one GPS file missing at priority 0, found over HTTP at 1.
        File.WriteAllText(serversXml, Servers.GpsFallbackServersXml().Replace("products/{wwww}/igs{wwww}{wd}.sp3", "missing/{wwww}/igs{wwww}{wd}.sp3"));
        ServerCollection servers = ServerCollection.DeserializeServer<ServerCollection>(serversXml);
        Station abcd = StationCollection.Deserialize<StationCollection>(Path.Combine(LocalServers.Bin, "stations.xml")).List_Station.Find(s => s.id == "ABCD");
        string outPath = LocalServers.NewFolder();
        // The span lies within a single day, so each product is fetched for that day only.
        var download = new BRIDAVAN_MMI.Download(servers, new DateTime(2024, 3, 15), new DateTime(2024, 3, 15, 0, 59, 59), outPath + "/", new List<Station> { abcd }, "");
        List<string> lines = new List<string>();
        download.OnNewMessageReceived += (sender, e) => { lock (lines) lines.Add(e.Status + " : " + e.StatusMessage); };
        download.OnDownloadCompleted += (sender, e) => { lock (lines) lines.Add(Line(e)); };

        // Only the first flag is set, as AddEphe would be for "sp3", so clock and bias files are
        // not requested.
        Thread thread = new Thread(() => download.StartDownload(true, false, false)) { IsBackground = true };
        thread.Start();
        // A hung StartDownload fails the test after 120 s instead of blocking it.
        Assert.True(thread.Join(120000), "StartDownload did not end");

        // The two files of the first GPS pass end in either order.
        lines.Sort(lines.IndexOf("Info : Downloading GPS Files") + 1, 2, StringComparer.Ordinal);
        // Each product begins with an Info line. Every attempted file then reports its status and
        // path, including attempts at lower priorities after a miss. A closing Info line says
        // complete or failed.
        Assert.Equal(new[]
        {
            "Info : Downloading Rinex Files",
            "Error : /archive/2024/075/abcd0750.24d.Z",
            "Successful : /rinex/2024/075/abcd0750.24d.Z",
            "Info : Downloading station ABCD : complete",
            "Info : Downloading Ephemeris Files",
            "Error : /missing/2305/igs23055.sp3.Z",
            "Info : Downloading Ephemeris ephe : failed",
            "Info : Downloading GPS Files",
            "Error : /brdc/2024/075/brdc0759.24n.Z",
            "Successful : /brdc/2024/075/brdc0750.24n.Z",
            "Successful : /brdc/2024/075/brdc0750.24n.Z",
            "Info : Downloading GPS brdc : complete",
            "Info : Downloading Glonass Files",
            "Successful : /brdc/2024/075/brdc0750.24g.Z",
            "Info : Downloading Glonass brdc : complete"
        }, lines);
        // Only files that were downloaded successfully remain in the output folder, and each is
        // listed once even when it was reported twice.
        Assert.Equal(new[] { "abcd0750.24d.Z", "brdc0750.24g.Z", "brdc0750.24n.Z" }, Directory.GetFiles(outPath).Select(Path.GetFileName).OrderBy(n => n).ToArray());
        // The downloaded station file is byte-identical to the server's copy.
        Assert.Equal(File.ReadAllBytes(Path.Combine(LocalServers.Data, "server", "rinex", "2024", "075", "abcd0750.24d.Z")), File.ReadAllBytes(Path.Combine(outPath, "abcd0750.24d.Z")));
    }
}
