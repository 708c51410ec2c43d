using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

/// <summary>
/// The README's FTP and HTTP servers on free loopback ports, serving data/server, and a copy of
/// BRIDAVAN_CMD whose servers.xml points at them.
/// </summary>
public class LocalServers : IDisposable
{
    public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    public static readonly string Data = Path.Combine(Bin, "data");

    public readonly string ServersXml;
    public readonly string AppDir;
    public readonly int FtpPort = FreePort();
    public readonly int HttpPort = FreePort();
    private readonly Process Ftp;
    private readonly Process Http;

    public LocalServers()
    {
        Ftp = StartPython("-m pyftpdlib -i 127.0.0.1 -p " + FtpPort + " -d \"" + Path.Combine(Data, "server") + "\"", FtpPort);
        Http = StartPython("-m http.server " + HttpPort + " --bind 127.0.0.1 -d \"" + Path.Combine(Data, "server") + "\"", HttpPort);
        ServersXml = File.ReadAllText(Path.Combine(Bin, "servers.xml"))
            .Replace("127.0.0.1:2121", "127.0.0.1:" + FtpPort).Replace("127.0.0.1:8080", "127.0.0.1:" + HttpPort);
        AppDir = CopyApp(null);
    }

    public void Dispose()
    {
        Ftp.Kill();
        Http.Kill();
    }

    /// <summary>
    /// ServersXml with a GPS file missing at priority 0, ahead of the one that exists, and that one
    /// served over HTTP at priority 1.
    /// </summary>
    public string GpsFallbackServersXml()
    {
        return ServersXml
            .Replace("format=\"brdc/{yyyy}/{ddd}/brdc{ddd}0.{yy}n\"", "format=\"brdc/{yyyy}/{ddd}/brdc{ddd}9.{yy}n.Z%/brdc/{yyyy}/{ddd}/brdc{ddd}0.{yy}n\"")
            .Replace("</gps>", "<url priority=\"1\" format=\"brdc/{yyyy}/{ddd}/brdc{ddd}0.{yy}n\" value=\"http://127.0.0.1:" + HttpPort + "\" extension=\".Z\" /></gps>");
    }

    /// <summary>
    /// Starts /usr/bin/python3 with these arguments and waits until the port answers.
    /// </summary>
    public static Process StartPython(string arguments, int port)
    {
        Process process = Process.Start(new ProcessStartInfo("/usr/bin/python3", arguments) { UseShellExecute = false, RedirectStandardError = true });
        process.ErrorDataReceived += (sender, e) => { };
        process.BeginErrorReadLine();
        for (int i = 0; i < 100; i++)
        {
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                    return process;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        throw new TimeoutException("server on port " + port + " did not start");
    }

    public static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "bridavan_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// The path written the Windows way, as the program builds its own.
    /// </summary>
    public static string Win(string path)
    {
        return path.Replace('/', '\\');
    }

    /// <summary>
    /// A folder holding BRIDAVAN_CMD.exe, its libraries, settings, stand-ins and databases, with
    /// servers.xml pointing at these servers (or the one given).
    /// </summary>
    public string CopyApp(string stationsXml, string serversXml = null)
    {
        string folder = NewFolder();
        foreach (string file in Directory.GetFiles(Bin))
        {
            string ext = Path.GetExtension(file);
            if (ext == ".exe" || ext == ".dll" || ext == ".config" || ext == ".xsd" || file.EndsWith("stations.xml"))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        }
        File.WriteAllText(Path.Combine(folder, "servers.xml"), serversXml ?? ServersXml);
        if (stationsXml != null)
            File.WriteAllText(Path.Combine(folder, "stations.xml"), stationsXml);
        return folder;
    }

    /// <summary>
    /// Runs BRIDAVAN_CMD.exe of appDir on a parameters file holding these elements (none: no
    /// argument) and gives back what it printed.
    /// </summary>
    public static string Run(string appDir, string parameters)
    {
        string arguments = "\"" + Path.Combine(appDir, "BRIDAVAN_CMD.exe") + "\"";
        if (parameters != null)
        {
            string file = Path.Combine(NewFolder(), "parameters.xml");
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<parameters>" + parameters + "</parameters>");
            arguments += " \"" + file + "\"";
        }
        ProcessStartInfo psi = new ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process process = Process.Start(psi))
        {
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(180000), "BRIDAVAN_CMD did not end");
            return output;
        }
    }
}

[CollectionDefinition("servers")]
public class ServersCollection : ICollectionFixture<LocalServers>
{
}
