using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BRIDAVAN_Entity;
using Zalvalio;
using Xunit;

/// <summary>
/// The 003 FTP client and the 001 Download class against local servers.
/// </summary>
[Collection("servers")]
public class DownloadTests
{
    private readonly LocalServers Servers;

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
        var server = LocalServers.StartPython("-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -u bridavan -P secret -d \"" + folder + "\"", port);
        try
        {
            FTPclient client = new FTPclient("127.0.0.1:" + port, "bridavan", "secret");
            List<string> messages = new List<string>();
            client.OnNewMessageReceived += (sender, e) => messages.Add(e.StatusMessage);

            Assert.Equal(new[] { "a.txt", "b.txt" }, client.ListDirectory("/").OrderBy(n => n).ToArray());
            Assert.True(client.FtpDelete("a.txt"));
            Assert.False(File.Exists(Path.Combine(folder, "a.txt")));
            Assert.Contains("List Directory", messages);
            Assert.Contains("Delete File", messages);
        }
        finally
        {
            server.Kill();
        }
    }

    [Fact]
    public void WindowDownloadTriesTheNextPriorityAndReportsEachFile()
    {
        string serversXml = Path.Combine(LocalServers.NewFolder(), "servers.xml");
        File.WriteAllText(serversXml, Servers.ServersXml);
        ServerCollection servers = ServerCollection.DeserializeServer<ServerCollection>(serversXml);
        Station abcd = StationCollection.Deserialize<StationCollection>(Path.Combine(LocalServers.Bin, "stations.xml")).List_Station.Find(s => s.id == "ABCD");
        string outPath = LocalServers.NewFolder();
        var download = new BRIDAVAN_MMI.Download(servers, new DateTime(2024, 3, 15), new DateTime(2024, 3, 15, 0, 59, 59), outPath + "/", new List<Station> { abcd }, "");
        List<string> lines = new List<string>();
        download.OnNewMessageReceived += (sender, e) => { lock (lines) lines.Add(e.Status + " : " + e.StatusMessage); };
        download.OnDownloadCompleted += (sender, e) => { lock (lines) lines.Add(e.DownloadStatus.Split(':')[0] + " : " + e.Message.Substring(e.Message.IndexOf('/', 6))); };

        download.StartDownload(false, false, false);

        Assert.Equal(new[]
        {
            "Info : Downloading Rinex Files",
            "Error : /archive/2024/075/abcd0750.24d.Z",
            "Successful : /rinex/2024/075/abcd0750.24d.Z",
            "Info : Downloading station ABCD : complete",
            "Info : Downloading GPS Files",
            "Successful : /brdc/2024/075/brdc0750.24n.Z",
            "Info : Downloading GPS brdc : complete",
            "Info : Downloading Glonass Files",
            "Successful : /brdc/2024/075/brdc0750.24g.Z",
            "Info : Downloading Glonass brdc : complete"
        }, lines);
        Assert.Equal(new[] { "abcd0750.24d.Z", "brdc0750.24g.Z", "brdc0750.24n.Z" }, Directory.GetFiles(outPath).Select(Path.GetFileName).OrderBy(n => n).ToArray());
        Assert.Equal(File.ReadAllBytes(Path.Combine(LocalServers.Data, "server", "rinex", "2024", "075", "abcd0750.24d.Z")), File.ReadAllBytes(Path.Combine(outPath, "abcd0750.24d.Z")));
    }
}
