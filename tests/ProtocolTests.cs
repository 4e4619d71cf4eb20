/*
 * Runs the counting-machine protocol end to end, with the static KYClient calls and the instance
 * KyTcpClient talking to KYServerSync, kyTcpServerSync, MyTcpServer, a CountingMachine and a local
 * listener that splits every reply. The servers are expected to hand out files from the GZHM files
 * folder under the startup path, which WaitingFile empties and refills. Because of that, these
 * tests share the folder and run one at a time. Each test has its own fixed port from 16101 to
 * 16107. Client calls follow the order ask (0), download (1) and confirm (7), then the remaining
 * commands.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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
    /// <summary>
    /// 12 bytes, the length the split-reply server reads after command 6.
    /// </summary>
    static readonly byte[] BankCode = Encoding.ASCII.GetBytes("BOC000000001");

    //三个柜员, 其余 93 项为空
    static byte[] Tellers()
    {
        // Slot i starts at i*16; for i = 1 the text T0000001P0000001 fills bytes 16..31.
        byte[] list = new byte[1536];
        for (int i = 0; i < 3; i++)
            Encoding.ASCII.GetBytes("T000000" + i + "P000000" + i).CopyTo(list, i * 16);
        return list;
    }

    static byte[] WaitingFile(string name)
    {
        Directory.CreateDirectory(Gzhm);
        // Only top-level files are removed, so the err subfolder and its contents stay.
        foreach (string f in Directory.GetFiles(Gzhm))
            File.Delete(f);
        // Two 1644-byte records after a 32-byte header make 3320 bytes; seed 1 gives the same
        // content on every call.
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
        // Gives the just-started server time to listen before the first connect.
        Thread.Sleep(300);
        Assert.True(KYClient.SendComm0("127.0.0.1", port, out length, out fileName));
        Assert.Equal(name, fileName);
        Assert.Equal(data.Length, length);
        Assert.True(KYClient.SendComm1("127.0.0.1", fileName, port, length, out buffer, out message));
        Assert.Equal(data, buffer);
        // An empty string is the expected reply to a confirm with true, and the loop below waits
        // up to 20 x 100 ms for the server to delete the file.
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
        // The teller count must also come through when the list arrives in two TCP segments.
        Assert.Equal(3, TellersSentInTwoParts(port));
    }

    //先发 1 字节, 停 100 ms 再发其余, 如同 TCP 把一段数据拆成两个报文段
    static void Split(Stream stream, byte[] data)
    {
        stream.Write(data, 0, 1);
        Thread.Sleep(100);
        stream.Write(data, 1, data.Length - 1);
    }

    //命令 4 的柜员表分两段到达服务端, 返回它数出的柜员数
    static int TellersSentInTwoParts(int port)
    {
        // NoDelay keeps the 1-byte first write from being held back and merged with the rest.
        using (var client = new TcpClient("127.0.0.1", port) { NoDelay = true })
        {
            var stream = client.GetStream();
            // A fixed 16-byte command header; the list is sent only after the 4-byte reply is
            // read, so header and list travel apart.
            stream.Write(new byte[] { 0, 85, 170, 255, 4, 0, 0, 240, 0, 6, 0, 0, 4, 0, 0, 0 }, 0, 16);
            var reader = new BinaryReader(stream);
            reader.ReadBytes(4);
            Split(stream, Tellers());
            // The server's answer to the list is the teller count as a 4-byte int.
            return reader.ReadInt32();
        }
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
            // Removes an err file left by an earlier test run, so the check below shows this run
            // made it.
            File.Delete(Path.Combine(Gzhm, "err", "CNYGZHM_20260101_9K0002.DAT.err"));
            int length;
            string fileName, message;
            Assert.True(KYClient.SendComm0("127.0.0.1", 16102, out length, out fileName));
            // A confirm with false: the file must no longer be offered, and an err file named
            // after it must appear.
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
        Assert.Equal(3, TellersSentInTwoParts(16103));

        // After the client closes, the process may use less than 500 ms of CPU in one second, so
        // the server must not keep looping on the closed connection.
        client.Close();
        Thread.Sleep(300);
        TimeSpan cpu = Process.GetCurrentProcess().TotalProcessorTime;
        Thread.Sleep(1000);
        Assert.True(Process.GetCurrentProcess().TotalProcessorTime - cpu < TimeSpan.FromMilliseconds(500));
        // Stopping and listening again on the same port must work, as a fresh client then shows.
        server.Stop();
        server.StartListenling("127.0.0.1", 16103);
        client = new KyTcpClient { IP = "127.0.0.1", Port = 16103 };
        Assert.True(client.SendComm3());

        //两个连接各自记住问到的文件: 后一个取走并删掉同一文件后, 前一个的确认不删另一个文件
        WaitingFile("c.KY0");
        // Same bytes as c.KY0, so two files are waiting at once.
        File.WriteAllBytes(Path.Combine(Gzhm, "d.KY0"), data);
        var second = new KyTcpClient { IP = "127.0.0.1", Port = 16103 };
        Assert.True(client.SendComm0(out length, out fileName));
        Assert.True(second.SendComm0(out length, out fileName));
        Assert.True(second.SendComm1(fileName, length, out buffer));
        Assert.True(second.SendComm7(true));
        Assert.True(second.SendComm0(out length, out fileName));
        // fileName now holds the file second was offered after its own confirm, and that file must
        // outlast client's later confirm.
        Assert.True(client.SendComm7(true));
        Assert.True(client.SendComm3());
        Assert.True(File.Exists(Path.Combine(Gzhm, fileName)));
        server.Stop();
    }

    [Fact]
    public void DebugCommandsReadTheMachinesData()
    {
        string file = Path.GetTempFileName();
        // 5000 bytes counting 0..255 and wrapping, so an offset error shows up as a mismatch.
        byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
        File.WriteAllBytes(file, data);
        // Starts the run without a pic folder under the startup path.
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
            // message becomes the assertion text if the download fails.
            Assert.True(KYClient.DebugGetImageData("127.0.0.1", 16104, length, out buffer, out message), message);
            Assert.Equal(data, buffer);
            Assert.True(KYClient.DebugAskWaveData("127.0.0.1", 16104, out length, out message));
            Assert.True(KYClient.DebugGetWaveData("127.0.0.1", 16104, length, out buffer));
            Assert.Equal(data, buffer);
            Assert.True(KYClient.DebugAskTextData("127.0.0.1", 16104, out length, out message));
            // Text data is only checked for success, not compared.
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

    //每个回复的数据都分两段发出的机具: 文件 split.FSN (5000 字节), 原样回送时间, 柜员数 3, 机具号 9000A101010
    static void ServeSplitReplies(TcpListener listener)
    {
        // Ends when listener.Stop makes AcceptTcpClient throw a SocketException.
        while (true)
        {
            TcpClient client;
            try
            {
                client = listener.AcceptTcpClient();
            }
            catch (SocketException)
            {
                return;
            }
            using (client)
            {
                client.NoDelay = true;
                var stream = client.GetStream();
                var reader = new BinaryReader(stream);
                byte[] header;
                // One connection may carry several commands; a short read means the client has
                // closed it.
                while ((header = reader.ReadBytes(16)).Length == 16)
                {
                    // The 4-byte OK goes out whole before any body; only the body is split.
                    stream.Write(ObneDor.TcpServer.Common.KYCommand.CommReplyOK, 0, 4);
                    byte[] fileInfo = new byte[64];
                    new byte[] { 0, 0, 0, 1 }.CopyTo(fileInfo, 0);
                    // File length 5000 goes at offset 4 and the name at offset 8; the rest of the
                    // 64 bytes stays zero.
                    BitConverter.GetBytes(5000).CopyTo(fileInfo, 4);
                    Encoding.ASCII.GetBytes("split.FSN").CopyTo(fileInfo, 8);
                    byte[] mac = new byte[24];
                    // Zero-padded to 24 bytes, which is why the KYClient result below has a NUL
                    // right after the number.
                    Encoding.ASCII.GetBytes("9000A101010").CopyTo(mac, 0);
                    // header[4] picks the reply body; any other value gets only the OK.
                    if (header[4] == 0)
                        Split(stream, fileInfo);
                    else if (header[4] == 2)
                    {
                        // Reads the 14-byte argument so the next header read stays aligned.
                        reader.ReadBytes(14);
                        Split(stream, fileInfo);
                    }
                    else if (header[4] == 3)
                        Split(stream, reader.ReadBytes(14));
                    else if (header[4] == 4)
                    {
                        // Reads the whole 1536-byte teller list, then replies with a count of 3.
                        reader.ReadBytes(1536);
                        Split(stream, BitConverter.GetBytes(3));
                    }
                    else if (header[4] == 5)
                        Split(stream, mac);
                    else if (header[4] == 6)
                    {
                        // Reads the 12-byte bank code, then replies with 12.
                        reader.ReadBytes(12);
                        Split(stream, BitConverter.GetBytes(12));
                    }
                }
            }
        }
    }

    [Fact]
    public void RepliesArrivingInTwoPartsAreReadWhole()
    {
        var listener = new TcpListener(IPAddress.Loopback, 16105);
        listener.Start();
        // A background thread cannot keep the test process alive, and listener.Stop in finally
        // ends its loop.
        new Thread(() => ServeSplitReplies(listener)) { IsBackground = true }.Start();
        try
        {
            int length;
            string fileName, message;
            var client = new KyTcpClient { IP = "127.0.0.1", Port = 16105 };
            // One KyTcpClient sends several commands in a row and must put each split reply back
            // together.
            Assert.True(client.SendComm0(out length, out fileName));
            Assert.Equal(("split.FSN", 5000), (fileName, length));
            Assert.True(client.SendComm2("20260101000000", out fileName));
            Assert.Equal("split.FSN", fileName);
            Assert.True(client.SendComm3());
            Assert.True(client.SendComm4(Tellers(), 3));
            Assert.True(client.SendComm5(out message));
            Assert.Equal("9000A101010", message);
            Assert.True(client.SendComm6(BankCode));
            client.Close();

            // The same replies read through KYClient; its SendComm2 returns the name in message,
            // and SendComm5 keeps the NUL padding.
            Assert.True(KYClient.SendComm0("127.0.0.1", 16105, out length, out fileName));
            Assert.Equal(("split.FSN", 5000), (fileName, length));
            Assert.True(KYClient.SendComm2("127.0.0.1", 16105, "20260101000000", out message));
            Assert.Equal("split.FSN", message);
            Assert.True(KYClient.SendComm3("127.0.0.1", 16105, out message));
            Assert.StartsWith("9000A101010\0", KYClient.SendComm5("127.0.0.1", 16105, out message));
        }
        finally
        {
            listener.Stop();
        }
    }

    //端口被占时启动失败, 端口空出后再次 Start 即监听; 命令头错误的连接被关闭
    static void AssertListensAgainAndClosesABadRequest(Action start, int port)
    {
        // The any-address listener holds the port, so the first start() finds it busy.
        var blocker = new TcpListener(IPAddress.Any, port);
        blocker.Start();
        start();
        Thread.Sleep(300);
        blocker.Stop();
        start();
        Thread.Sleep(300);
        using (var client = new TcpClient("127.0.0.1", port))
        {
            var stream = client.GetStream();
            // If the server keeps the connection open, the read fails with a timeout instead of
            // hanging the test.
            stream.ReadTimeout = 3000;
            stream.Write(new byte[16], 0, 16);
            // An all-zero header must get no reply; Read returning 0 means the server closed the
            // connection.
            Assert.Equal(0, stream.Read(new byte[4], 0, 4));
        }
        string message;
        // The server must still serve a valid command after that.
        Assert.True(KYClient.SendComm3("127.0.0.1", port, out message));
    }

    [Fact]
    public void ServersListenAgainAfterAFailedStartAndCloseBadRequests()
    {
        var sync = new KYServerSync { port = 16106 };
        var tcpSync = new kyTcpServerSync { port = 16107 };
        try
        {
            AssertListensAgainAndClosesABadRequest(sync.Start, 16106);
            AssertListensAgainAndClosesABadRequest(tcpSync.Start, 16107);
        }
        finally
        {
            sync.Stop();
            tcpSync.Stop();
        }
    }
}
