using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BraveVan;
using ObneDor.TcpServer;
using Xunit;

//单独运行, 以便测量本进程的 CPU 时间
[CollectionDefinition("Protocol", DisableParallelization = true)]
public class ProtocolCollection
{
}

[Collection("Protocol")]
public class ProtocolTests
{
    static readonly string Gzhm = Path.Combine(Application.StartupPath, "GZHM files");
    static readonly byte[] BankCode = Encoding.ASCII.GetBytes("BOC000000001");

    //三个柜员, 其余 93 项为空
    static byte[] Tellers()
    {
        byte[] list = new byte[1536];
        for (int i = 0; i < 3; i++)
            Encoding.ASCII.GetBytes("T000000" + i + "P000000" + i).CopyTo(list, i * 16);
        return list;
    }

    static byte[] WaitingFile(string name)
    {
        Directory.CreateDirectory(Gzhm);
        foreach (string f in Directory.GetFiles(Gzhm))
            File.Delete(f);
        byte[] data = new byte[32 + 1644 * 2];
        new Random(1).NextBytes(data);
        File.WriteAllBytes(Path.Combine(Gzhm, name), data);
        return data;
    }

    static void FetchAndConfirm(int port, string name, byte[] data)
    {
        int length;
        string fileName, message;
        byte[] buffer;
        Thread.Sleep(300);
        Assert.True(KYClient.SendComm0("127.0.0.1", port, out length, out fileName));
        Assert.Equal(name, fileName);
        Assert.Equal(data.Length, length);
        Assert.True(KYClient.SendComm1("127.0.0.1", fileName, port, length, out buffer, out message));
        Assert.Equal(data, buffer);
        Assert.Equal("", KYClient.SendComm7("127.0.0.1", port, true, out message));
        for (int i = 0; i < 20 && File.Exists(Path.Combine(Gzhm, name)); i++)
            Thread.Sleep(100);
        Assert.False(File.Exists(Path.Combine(Gzhm, name)));
        Assert.True(KYClient.SendComm0("127.0.0.1", port, out length, out fileName));
        Assert.Equal("", fileName);
        Assert.True(KYClient.SendComm3("127.0.0.1", port, out message));
        Assert.StartsWith("9000A101010", KYClient.SendComm5("127.0.0.1", port, out message));
        Assert.True(KYClient.SendComm4("127.0.0.1", port, Tellers(), 3, out message));
        Assert.True(KYClient.SendComm6("127.0.0.1", port, out message, BankCode));
    }

    [Fact]
    public void KYClientFetchesAWaitingFileFromKYServerSync()
    {
        byte[] data = WaitingFile("GZHM_9000A101010_20260101.FSN");
        var server = new KYServerSync { port = 16101, machineMac = "9000A101010" };
        server.Start();
        try
        {
            FetchAndConfirm(16101, "GZHM_9000A101010_20260101.FSN", data);
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void KYClientFetchesAWaitingFileFromKyTcpServerSync()
    {
        byte[] data = WaitingFile("CNYGZHM_20260101_9K0001.DAT");
        var server = new kyTcpServerSync { port = 16102, machineMac = "9000A101010" };
        server.Start();
        try
        {
            FetchAndConfirm(16102, "CNYGZHM_20260101_9K0001.DAT", data);
            WaitingFile("CNYGZHM_20260101_9K0002.DAT");
            File.Delete(Path.Combine(Gzhm, "err", "CNYGZHM_20260101_9K0002.DAT.err"));
            int length;
            string fileName, message;
            Assert.True(KYClient.SendComm0("127.0.0.1", 16102, out length, out fileName));
            KYClient.SendComm7("127.0.0.1", 16102, false, out message);
            Assert.True(KYClient.SendComm0("127.0.0.1", 16102, out length, out fileName));
            Assert.Equal("", fileName);
            Assert.True(File.Exists(Path.Combine(Gzhm, "err", "CNYGZHM_20260101_9K0002.DAT.err")));
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void KyTcpClientFetchesAndConfirmsOverOneConnectionFromMyTcpServer()
    {
        byte[] data = WaitingFile("a.KY0");
        var server = new MyTcpServer();
        server.StartListenling("127.0.0.1", 16103);
        var client = new KyTcpClient { IP = "127.0.0.1", Port = 16103 };
        int length;
        string fileName;
        byte[] buffer;
        Assert.True(client.SendComm0(out length, out fileName));
        Assert.Equal("a.KY0", fileName);
        Assert.True(client.SendComm1(fileName, length, out buffer));
        Assert.Equal(data, buffer);
        Assert.True(client.SendComm7(true));
        Assert.True(client.SendComm0(out length, out fileName));
        Assert.Equal("", fileName);
        Assert.False(File.Exists(Path.Combine(Gzhm, "a.KY0")));
        Assert.True(client.SendComm4(Tellers(), 3));
        Assert.True(client.SendComm6(BankCode));

        client.Close();
        Thread.Sleep(300);
        TimeSpan cpu = Process.GetCurrentProcess().TotalProcessorTime;
        Thread.Sleep(1000);
        Assert.True(Process.GetCurrentProcess().TotalProcessorTime - cpu < TimeSpan.FromMilliseconds(500));
        server.Stop();
        server.StartListenling("127.0.0.1", 16103);
        client = new KyTcpClient { IP = "127.0.0.1", Port = 16103 };
        Assert.True(client.SendComm3());
        server.Stop();
    }

    [Fact]
    public void DebugCommandsReadTheMachinesData()
    {
        string file = Path.GetTempFileName();
        byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
        File.WriteAllBytes(file, data);
        if (Directory.Exists(Path.Combine(Application.StartupPath, "pic")))
            Directory.Delete(Path.Combine(Application.StartupPath, "pic"), true);
        var machine = new CountingMachine(16104, file);
        machine.Start();
        try
        {
            int length;
            string message;
            byte[] buffer;
            Assert.True(KYClient.DebugAskImageData("127.0.0.1", 16104, out length, out message));
            Assert.Equal(5000, length);
            Assert.True(KYClient.DebugGetImageData("127.0.0.1", 16104, length, out buffer, out message), message);
            Assert.Equal(data, buffer);
            Assert.True(KYClient.DebugAskWaveData("127.0.0.1", 16104, out length, out message));
            Assert.True(KYClient.DebugGetWaveData("127.0.0.1", 16104, length, out buffer));
            Assert.Equal(data, buffer);
            Assert.True(KYClient.DebugAskTextData("127.0.0.1", 16104, out length, out message));
            Assert.True(KYClient.DebugGetTextData("127.0.0.1", 16104, length, out buffer));
            Assert.True(KYClient.DebugAskBinData("127.0.0.1", 16104, out length, out message));
            Assert.True(KYClient.DebugGetBinData("127.0.0.1", 16104, length, out buffer));
            Assert.Equal(data, buffer);
        }
        finally
        {
            machine.Stop();
        }
    }
}
