/*
 * Serves a binary command protocol over TCP on a single listen thread that handles one client at a
 * time, one command per connection, and closes each connection in a finally block. The commands
 * are file query, file send, a fixed reply, echo, teller count, MAC report, clock feedback and
 * delete. Start builds a TcpListener on all IPv4 interfaces at port once, launches Listen on a new
 * thread and makes sure the "GZHM files" folder exists. Stop stops the listener and aborts that
 * thread, and a later Start reuses the same listener. fileName and fileLength are instance fields,
 * so a query on one connection chooses the file that send and delete commands on later connections
 * act on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Management;

using KyBll;
using ObneDor.TcpServer.Common;

namespace ObneDor.TcpServer
{
    public class KYServerSync
    {
        /// <summary>
        /// Created once by the first Start from IPAddress.Any and the port value at that time, and
        /// reused by every later Start.
        /// </summary>
        private TcpListener _tcpListener;
        private Thread _listenThread;
        /// <summary>
        /// Keeps Start from launching a second Listen thread; it is cleared by Stop and by Listen
        /// when the listener cannot start, so a later Start can try again.
        /// </summary>
        private bool threadRunStatus = false;

        string GZHM_filePath = Application.StartupPath + "\\GZHM files";
        string fileName = "";//GZHM_BOCOM13100000301_20130332113309.DAT
        /// <summary>
        /// These fields persist across connections: the query command sets them, and the send and
        /// delete commands use them. Because each connection carries one command, those usually
        /// arrive on later connections.
        /// </summary>
        int fileLength = 0;
        /// <summary>
        /// Read only when the listener is first created, so it must be set before the first Start.
        /// </summary>
        public int port = 1000;
        /// <summary>
        /// Reported as ASCII in the 24-byte reply to command 5; text longer than 24 bytes makes
        /// Array.Copy throw, and that connection is closed without the data.
        /// </summary>
        public string machineMac = "";

        public KYServerSync()
        {

        }

        /// <summary>
        /// Can be called again: the listener is built only once, and a new listen thread starts
        /// only when none is marked running. The folder check runs after the thread has started.
        /// </summary>
        public void Start()
        {
            if (_tcpListener == null)
            {
                IPAddress ipAddress = IPAddress.Parse("0.0.0.0");
                // IPAddress.Any accepts connections on every IPv4 interface of the machine.
                _tcpListener = new TcpListener(IPAddress.Any,port);
            }

            if (!threadRunStatus)
            {
                // Not marked as background, so this thread keeps the process alive until Stop
                // aborts it.
                _listenThread = new Thread(Listen);
                threadRunStatus = true;
                _listenThread.Start();
            }

            // The command handlers call GetFiles on this folder, which throws if the folder does
            // not exist.
            if (!Directory.Exists(GZHM_filePath))
            {
                Directory.CreateDirectory(GZHM_filePath);
            }
        }

        /// <summary>
        /// Stopping the listener makes the blocked AcceptTcpClient fail. That failure is absorbed
        /// inside the loop, so the Abort that follows is what ends the thread. Does nothing if
        /// Start was never called.
        /// </summary>
        public void Stop()
        {
            if (_tcpListener != null)
            {
                _tcpListener.Stop();
                _listenThread.Abort();
                threadRunStatus = false;
            }
        }

        /// <summary>
        /// Returns the first IPv4 address the host name resolves to, or the first address of any
        /// family when there is no IPv4 one; an empty address list makes the indexing throw.
        /// </summary>
        private static string GetLocalIP()
        {
            IPHostEntry ipHostEntry = Dns.GetHostEntry(Dns.GetHostName());
            IPAddress reval = ipHostEntry.AddressList[0];
            for (int i = 0; i < ipHostEntry.AddressList.Length; i++)
            {
                if (ipHostEntry.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                {
                    reval = ipHostEntry.AddressList[i];
                    break;
                }
            }
            return reval.ToString();
        }

        private string GetRealIpAddress()
        {
            List<string> ipList = new List<string>();
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();

            foreach (ManagementObject mo in moc)
            {
                string serviceName = mo["ServiceName"] as string;

                // 忽略虚拟机 和拨号产生的IP地址
                if ((bool)mo["IPEnabled"] &&
                    !serviceName.ToLower().Contains("vmnetadapter") &&
                    !serviceName.ToLower().Contains("ppoe") &&
                    !serviceName.ToLower().Contains("bthpan") &&
                    !serviceName.ToLower().Contains("tapvpn") &&
                    !serviceName.ToLower().Contains("ndisip") &&
                    !serviceName.ToLower().Contains("sinforvnic"))
                {
                    string[] addresses = mo["IPAddress"] as string[];
                    if (null != addresses)
                    {
                        foreach (string ip in addresses)
                        {
                            if (ip != "0.0.0.0")
                            {
                                ipList.Add(ip);
                            }
                        }
                    }
                    mo.Dispose();
                }
            }
            return ipList[0];
        }

        /// <summary>
        /// Runs on _listenThread: it starts the listener, then serves one client at a time. For
        /// each client it reads a 16-byte header as four 4-byte fields (marker, command and two
        /// lengths), handles exactly one command and closes the connection. A second client waits
        /// in the listener backlog until the current one finishes or times out.
        /// </summary>
        private void Listen()
        {
            try
            {
                // Throws a SocketException when the port cannot be used, which ends this thread
                // through the outer handler.
                _tcpListener.Start();
                Console.WriteLine("Server Start OK");

                while (true)
                {
                    TcpClient tcpClient = null;
                    try
                    {
                        byte[] _header = new byte[4];
                        byte[] _command = new byte[4];
                        byte[] _length = new byte[4];
                        byte[] _retLength = new byte[4];

                        Console.WriteLine(System.Environment.NewLine + "Listening...");

                        // Errors from accepting, including those after Stop, are absorbed by the
                        // inner handler, and the loop goes round again.
                        tcpClient = _tcpListener.AcceptTcpClient();
                        Console.WriteLine("Get Data");

                        // Ten-second limits on every read and write keep a silent client from
                        // holding the single listen thread longer; a timeout surfaces as an
                        // exception that the inner handler absorbs before the connection is
                        // closed.
                        tcpClient.ReceiveTimeout = 10000;
                        tcpClient.SendTimeout = 10000;
                        NetworkStream networkStream = tcpClient.GetStream();
                        networkStream.WriteTimeout = 10000;
                        networkStream.ReadTimeout = 10000;
                            
                        if (networkStream.CanRead)
                        {
                            Console.WriteLine("Data Can Read");

                            //Read header
                            System.Int32 NumberOfBytesRead = networkStream.Read(_header, 0, 4);
                            // The marker is compared after its byte order is reversed, so
                            // KYCommand.CommHeader holds the wire bytes in reverse order.
                            _header = Utility.ReverseBytes(_header);
                            if (!Utility.CompareBytes(_header, KYCommand.CommHeader))
                            {
                                Console.WriteLine("_header错误");
                                Utility.Write2Log("_header错误");
                                continue;
                            }

                            //Read command
                            NumberOfBytesRead = networkStream.Read(_command, 0, 4);
                            // The command bytes are reversed the same way before being matched
                            // against KYCommand.Comm0 to Comm7.
                            _command = Utility.ReverseBytes(_command);
                            if (NumberOfBytesRead != 4)
                            {
                                Console.WriteLine("_command错误");
                                Utility.Write2Log("_command错误");
                                continue;
                            }


                            NumberOfBytesRead = networkStream.Read(_length, 0, 4);
                            // The two length fields are read in machine byte order without
                            // reversal, and each must arrive as a full 4 bytes; the handlers below
                            // read fixed payload sizes.
                            int length = BitConverter.ToInt32(_length, 0);
                            if (NumberOfBytesRead != 4)
                            {
                                Console.WriteLine("_length错误");
                                Utility.Write2Log("_length错误");
                                continue;
                            }

                            NumberOfBytesRead = networkStream.Read(_retLength, 0, 4);
                            int retLength = BitConverter.ToInt32(_retLength, 0);
                            if (NumberOfBytesRead != 4)
                            {
                                Console.WriteLine("_length错误");
                                Utility.Write2Log("_retLength错误");
                                continue;
                            }
                    
                            // Query: replies with OK, then a 64-byte block of 0,0,0,1, the file
                            // length in little-endian order and the name as zero-padded 56-byte
                            // ASCII.
                            if (Utility.CompareBytes(_command, KYCommand.Comm0))
                            {
                                Console.WriteLine("Receive Command 0");

                                if (networkStream.CanWrite)
                                {
                                    networkStream.Write(KYCommand.CommReplyOK, 0, 4);
                                    Console.WriteLine("Write Command 0 OK");
                                }

                                if (networkStream.CanWrite)
                                {
                                    fileName = "";
                                    fileLength = 0;

                                    DirectoryInfo folder = new DirectoryInfo(GZHM_filePath);
                                    FileInfo[] files = folder.GetFiles();
                                    // There is no name-length or age filter: the first file in
                                    // GetFiles order with any of the three upper-case extensions
                                    // wins, and the resize cuts names longer than 56 bytes.
                                    foreach (FileInfo fs in files)
                                    {
                                        string fsextend = Path.GetExtension(GZHM_filePath + "\\" + fs.Name);
                                        if (fsextend == ".DAT")
                                        {
                                            fileName = fs.Name;
                                            fileLength = (int)fs.Length;
                                            break;
                                        }
                                        if (fsextend == ".FSN")
                                        {
                                            fileName = fs.Name;
                                            fileLength = (int)fs.Length;
                                            break;
                                        }

                                        if (fsextend == ".KY0")
                                        {
                                            fileName = fs.Name;
                                            fileLength = (int)fs.Length;
                                            break;
                                        }
                                    }

                                    // A zero-length file counts as no file and gets 64 zero bytes.
                                    if (fileName != "" && fileLength != 0)
                                    {
                                        byte[] ret = new byte[4] {0,0,0,1};
                                        Array.Resize<byte>(ref ret, 64); 
                                        Byte[] data = System.BitConverter.GetBytes(fileLength);
                                        System.Array.Copy(data, 0, ret, 4, 4);
                                        Byte[] file = System.Text.Encoding.ASCII.GetBytes(fileName);
                                        Array.Resize<byte>(ref file,56);
                                        System.Array.Copy(file, 0, ret, 8, 56);
                                        networkStream.Write(ret, 0, 64);
                                        Console.WriteLine("Write Command 0 Data" + System.Text.Encoding.ASCII.GetString(ret));
                                    }
                                    else
                                    {
                                        byte[] ret = new byte[64];
                                        networkStream.Write(ret, 0, 64);
                                        Console.WriteLine("Write Command 0 Data" + System.Text.Encoding.ASCII.GetString(ret));
                                    }
                                }                                
                            }
                            else if (Utility.CompareBytes(_command, KYCommand.Comm1))
                            {
                                Console.WriteLine("Receive Command 1");

                                if (networkStream.CanWrite)
                                {
                                    networkStream.Write(KYCommand.CommReplyOK, 0, 4);
                                    Console.WriteLine("Write Command 1 OK");
                                }

                                // Sends the file named by the last query, even one made on an
                                // earlier connection, reading fileLength bytes with one Read call
                                // and writing them with one Write.
                                if (networkStream.CanWrite)
                                {
                                    byte[] ret = new byte[fileLength];
                                    using (FileStream fu = new FileStream(GZHM_filePath + "\\" + fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        fu.Read(ret, 0, ret.Length);
                                        fu.Close();
                                    }

                                    networkStream.Write(ret, 0, ret.Length);
                                    Console.WriteLine("Write Command 1 Data");
                                }
                                
                            }
                            else if (Utility.CompareBytes(_command, KYCommand.Comm2))
                            {
                                Console.WriteLine("Receive Command 2");

                                if (networkStream.CanWrite)
                                {
                                    networkStream.Write(KYCommand.CommReplyOK, 0, 4);
                                    Console.WriteLine("Write Command 2 OK");
                                }

                                if (networkStream.CanRead)
                                {
                                    // Reads a 14-byte payload and answers with a fixed 64-byte
                                    // block in the query layout that carries constant length bytes
                                    // and a constant name rather than any real file.
                                    Byte[] byData = new Byte[14];

                                    Utility.ReadBytes(networkStream, byData, 14);
                                    String strContent = System.Text.Encoding.ASCII.GetString(byData);
                                    Console.WriteLine("Receive Command 2 Data " + strContent);
                                }

                                if (networkStream.CanWrite)
                                {
                                    byte[] ret = new byte[] { 0x0, 0x0, 0x0, 0x1, 0x01, 0x02, 0x03, 0x04 };
                                    Array.Resize<byte>(ref ret, 64);
                                    Byte[] msg = System.Text.Encoding.ASCII.GetBytes("GZHM_BOCOM13ABCDEFG0500000101_20130328093516.DAT");
                                    Array.Resize<byte>(ref msg, 56);
                                    System.Array.Copy(msg, 0, ret, 8, 56);

                                    networkStream.Write(ret, 0, 64);
                                    Console.WriteLine("Write Command 2 Data" + ret);
                                }
                            }
                            else if (Utility.CompareBytes(_command, KYCommand.Comm3))
                            {
                                Console.WriteLine("Receive Command 3");

                                if (networkStream.CanWrite)
                                {
                                    networkStream.Write(KYCommand.CommReplyOK, 0, 4);
                                    Console.WriteLine("Write Command 3 OK");
                                }

                                // byData stays null when the stream cannot be read, and then no
                                // echo is written.
                                Byte[] byData = null;
                                if (networkStream.CanRead)
                                {
                                    // The 14 bytes are logged through Utility.Write2Log and sent
                                    // back unchanged.
                                    byData = new Byte[14];

                                    Utility.ReadBytes(networkStream, byData, 14);
                                    String strContent = System.Text.Encoding.ASCII.GetString(byData);
                                    Utility.Write2Log(strContent);
                                    Console.WriteLine("Receive Command 3 Data " + strContent);
                                }

                                if (networkStream.CanWrite)
                                {
                                    if (byData != null)
                                    {
                                        networkStream.Write(byData, 0, 14);
                                        Console.WriteLine("Write Command 3 Data " + System.Text.Encoding.ASCII.GetString(byData));
                                    }
                                }                   
                            }
                            else if (Utility.CompareBytes(_command, KYCommand.Comm4))
                            {
                                Console.WriteLine("Receive Command 4");

                                if (networkStream.CanWrite)
                                {
                                    networkStream.Write(KYCommand.CommReplyOK, 0, 4);
                                    Console.WriteLine("Write Command 4 OK");
                                }
                                // Stays 0 if the stream cannot be read, and that 0 is still
                                // written as the reply.
                                int tellCount = 0;
                                if (networkStream.CanRead)
                                {
                                    // KYCommon.BuilderTells splits the 1536-byte block; each
                                    // teller name is printed, and only non-empty names are
                                    // counted.
                                    Byte[] byData = new Byte[1024 + 256 + 256];

                                    Utility.ReadBytes(networkStream, byData, 1024 + 256 + 256);
                                    TellInfo[] tells = KYCommon.BuilderTells(byData);
                                    Console.WriteLine("Receive Command 4 Data: " + tells.Length);
                                    foreach (TellInfo tell in tells)
                                    {
                                        Console.WriteLine(tell.Teller);
                                        if (tell.Teller != "") tellCount++;
                                    }
                                }

                                if (networkStream.CanWrite)
                                {
                                    // The count goes out as a 4-byte int in machine byte order.
                                    networkStream.Write(BitConverter.GetBytes(tellCount), 0, 4);
                                    Console.WriteLine("Write Command 4 Data");
                                }
                            }
                            else if (Utility.CompareBytes(_command, KYCommand.Comm5))
                            {
                                Console.WriteLine("Receive Command 5");

                                if (networkStream.CanWrite)
                                {
                                    networkStream.Write(KYCommand.CommReplyOK, 0, 4);
                                    Console.WriteLine("Write Command 5 OK");

                                    String mm = machineMac;
                                    Byte[] bmm = System.Text.Encoding.ASCII.GetBytes(mm);
                                    // The reply is always 24 bytes, zero-filled after the MAC
                                    // text; the OK and the data are both written only when the
                                    // stream is writable.
                                    Byte[] omm = new Byte[12 + 6 + 6];

                                    System.Array.Copy(bmm, 0, omm, 0, bmm.Length);
                                    networkStream.Write(omm, 0, omm.Length);
                                    Console.WriteLine("Write Command 5 Data " + mm);
                                }
                            }
                            else if (Utility.CompareBytes(_command, KYCommand.Comm6))
                            {
                                Console.WriteLine("Receive Command 6");

                                if (networkStream.CanWrite)
                                {
                                    networkStream.Write(KYCommand.CommReplyOK, 0, 4);
                                    Console.WriteLine("Write Command 6 OK");
                                }
                                if (networkStream.CanRead)
                                {
                                    Byte[] bankCode = new Byte[12];
                                    // Replies with the return value of Utility.ReadBytes in 4
                                    // bytes, not with the 12-byte payload.
                                    networkStream.Write(BitConverter.GetBytes(Utility.ReadBytes(networkStream, bankCode, 12)), 0, 4);
                                }
                            }
                            else if (Utility.CompareBytes(_command, KYCommand.Comm7))
                            {
                                Console.WriteLine("Receive Command 7");

                                if (networkStream.CanWrite)
                                {
                                    networkStream.Write(KYCommand.CommReplyOK, 0, 4);
                                    Console.WriteLine("Write Command 7 OK");
                                }

                                if (networkStream.CanRead)
                                {
                                    byte[] recvResult = new byte[4];
                                    Utility.ReadBytes(networkStream, recvResult, recvResult.Length);
                                    // Deletes the file from the last query, which may have come on
                                    // an earlier connection, only when the client sends exactly 1.
                                    int nRecvResult = BitConverter.ToInt32(recvResult,0);
                                    if (nRecvResult == 1)
                                    {
                                        File.Delete(GZHM_filePath + "\\" + fileName);
                                    }
                                }
                            }
                            else
                            {
                                // Unknown commands get the error reply, and then the connection is
                                // closed like every other.
                                Console.WriteLine("Receive Command anther");

                                if (networkStream.CanWrite)
                                {
                                    networkStream.Write(KYCommand.CommReplyError, 0, 4);
                                    Console.WriteLine("Write Command anther OK");
                                }
                                
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        //continue 与异常也关闭连接
                        if (tcpClient != null) tcpClient.Close();
                    }
                }
            }
            catch (SocketException ex)
            {
                //监听失败 (如端口已占用): 记下原因, 再次 Start 时重新监听
                threadRunStatus = false;
                // Only a failure of _tcpListener.Start reaches this handler, because every error
                // from accepting or serving a client is absorbed by the inner one.
                Utility.Write2Log(ex.Message);
            }
            catch (Exception)
            {
            }
        }
    }
}
