/*
 * Runs ZaltaZo.exe under mono in a temp client folder, against a python3 http.server serving a
 * temp site that holds version.txt and update.zip. When the site version is higher than the one in
 * config.ini, the update must be unzipped into the client folder and recorded in config.ini. When
 * the versions are equal, the folder must stay untouched.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

public class ZaltaZoTests
{
    static string NewSite(int version, out string client)
    {
        string site = Path.Combine(Path.GetTempPath(), "zz-site-" + Guid.NewGuid().ToString("N"));
        client = Path.Combine(Path.GetTempPath(), "zz-client-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(site, "content"));
        Directory.CreateDirectory(client);
        File.WriteAllText(Path.Combine(site, "content", "new.txt"), "version " + version);
        File.WriteAllText(Path.Combine(site, "version.txt"), "[NETWORK]\nVersion=" + version + "\n");
        // Zips only the top level of content, so new.txt sits at the zip root and unpacks straight
        // into the client folder.
        new FastZip().CreateZip(Path.Combine(site, "update.zip"), Path.Combine(site, "content"), false, "");
        return site;
    }

    static string RunUpdater(string site, string client, int installed)
    {
        // Port 0 lets the OS pick a free port, which is released again so python can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var server = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1")
        { WorkingDirectory = site, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
        try
        {
            // Gives http.server time to start listening.
            Thread.Sleep(1000);
            File.WriteAllText(Path.Combine(client, "config.ini"), "[NETWORK]\nURL=http://127.0.0.1:" + port
                + "/\nFileName=update.zip\nClientName=NoSuchClient\nVersion=" + installed + "\n");
            var updater = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZaltaZo.exe") + "\"")
            { WorkingDirectory = client, UseShellExecute = false, RedirectStandardOutput = true });
            // Reading all output before WaitForExit keeps a full pipe from blocking the updater.
            string output = updater.StandardOutput.ReadToEnd();
            updater.WaitForExit();
            return output;
        }
        finally
        {
            server.Kill();
        }
    }

    [Fact]
    public void NewerVersionIsDownloadedUnzippedAndRecorded()
    {
        string client;
        string site = NewSite(5, out client);
        RunUpdater(site, client, 3);
        Assert.Equal("version 5", File.ReadAllText(Path.Combine(client, "new.txt")));
        Assert.Contains("Version=5", File.ReadAllText(Path.Combine(client, "config.ini")));
    }

    [Fact]
    public void SameVersionLeavesTheFolderAsItWas()
    {
        string client;
        string site = NewSite(4, out client);
        RunUpdater(site, client, 4);
        Assert.False(File.Exists(Path.Combine(client, "new.txt")));
        // When versions match, the zip is not even downloaded.
        Assert.False(File.Exists(Path.Combine(client, "update.zip")));
        Assert.Contains("Version=4", File.ReadAllText(Path.Combine(client, "config.ini")));
    }
}
