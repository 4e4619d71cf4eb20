// Stand-in for the counting machine (a device) that answers KYClient's Debug* commands: a 16-byte
// command whose fourth command byte is 0xDB; an odd command (01, 03, 05, 07: ask for image, wave,
// text, bin data) is answered with 0xAAAAAAAA and the length of the file it is given, an even one
// (02, 04, 06, 08: get) with 0xAAAAAAAA and that many bytes of the file.
// Usage: mono CountingMachine.exe PORT FILE
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class CountingMachine
{
    private readonly TcpListener listener;
    private readonly string file;

    public CountingMachine(int port, string file)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        this.file = file;
    }

    public static void Main(string[] args)
    {
        new CountingMachine(int.Parse(args[0]), args[1]).Serve();
    }

    public void Start()
    {
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        listener.Stop();
    }

    private void Serve()
    {
        listener.Start();
        try
        {
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    byte[] command = new byte[16];
                    for (int read = 0; read < 16; )
                        read += stream.Read(command, read, 16 - read);
                    byte[] data = File.ReadAllBytes(file);
                    stream.Write(new byte[] { 0xAA, 0xAA, 0xAA, 0xAA }, 0, 4);
                    if (command[4] % 2 == 1)
                        stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
                    else
                        stream.Write(data, 0, Math.Min(BitConverter.ToInt32(command, 12), data.Length));
                }
            }
        }
        catch (SocketException)
        {
        }
    }
}
