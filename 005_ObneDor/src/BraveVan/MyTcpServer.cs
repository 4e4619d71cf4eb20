/*
 * Runs a TCP server that serves a small binary command protocol: it offers, sends and deletes
 * files in the "GZHM files" folder under the startup path, echoes payloads, counts teller entries
 * and reports machineMac. StartListenling binds the socket and starts WatchConnecting on a
 * background thread. WatchConnecting records each accepted socket and a new RecMsg thread in dict
 * and dictThread, keyed by the remote endpoint string. RecMsg handles commands until the
 * connection fails, then removes its own entries. Both maps are guarded by locking dict, and Stop
 * closes every client, aborts their threads and closes the listener. On a connection, the query
 * command must come first, because send and delete use the file it picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Management;


using KyBll;
using ObneDor.TcpServer;
using ObneDor.TcpServer.Common;

namespace BraveVan
{
    public class MyTcpServer
    {      
        public int PictureServerId = 0;
        /// <summary>
        /// Becomes true only after Bind, Listen and the accept thread have all succeeded; a
        /// SocketException from Bind returns early and leaves it false, and Stop resets it.
        /// </summary>
        public bool IsRunning = false;
        /// <summary>
        /// Maps each client's RemoteEndPoint string (address and port) to its socket; it is also
        /// the lock object for both this map and dictThread, which the accept thread, every RecMsg
        /// thread and Stop all touch.
        /// </summary>
        private Dictionary<string, Socket> dict = new Dictionary<string, Socket>();
        private Dictionary<string, Thread> dictThread = new Dictionary<string,Thread>();

        /// <summary>
        /// The query scans this folder, and sending and deleting resolve names against it; nothing
        /// in this class creates it, so if it is missing GetFiles throws and the general handler in
        /// RecMsg closes that connection.
        /// </summary>
        string GZHM_filePath = Application.StartupPath + "\\GZHM files";

        public string DataSaveFolder = "";
        //查询包
            public static byte[] start_work = { 0x40, 0x40, (byte)0x4A, (byte)0x4C};
            public static byte[] msg_lenght = { 0x2E, 0x00, 0x00, 0x00 };
            public static byte[] msg_len_TimeSync = { 0x3A, 0x00, 0x00, 0x00 };
            public static byte[] version = { 0x0A, 0x00 };
            public static byte[] success = { 0xF0, 0x00 };

        /// <summary>
        /// Sent as ASCII in the 24-byte reply to command 0xF0000005; it is copied at its full
        /// length, so text longer than 24 bytes makes Array.Copy throw and ends that connection.
        /// </summary>
        public string machineMac = "";
        
        public enum MyBusinessStatus
        {
            Start = 0,
            End = 1,
            Cancel = 2
        }

        private Socket socketWatch;
        private System.Threading.Thread threadWatch;

        /// <summary>
        /// IPAddress.Parse sits outside the try, so a malformed ip string throws to the caller,
        /// while a bind failure such as an address already in use returns quietly with IsRunning
        /// still false.
        /// </summary>
        public void StartListenling(string ip,int port)
        {
            socketWatch = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPAddress address = System.Net.IPAddress.Parse(ip);
            IPEndPoint point = new IPEndPoint(address, port);
            try
            {
                socketWatch.Bind(point);
            }
            catch (SocketException)
            {
                return;
            }
            // Up to 10 pending connections may queue before WatchConnecting accepts them.
            socketWatch.Listen(10);
            threadWatch = new Thread(WatchConnecting);
            // A background thread, so a blocked Accept does not keep the process alive once all
            // foreground threads have ended.
            threadWatch.IsBackground = true;
            threadWatch.Start();
            IsRunning = true;
        }

        /// <summary>
        /// Runs on threadWatch for the listener's lifetime; Accept blocks until a client arrives,
        /// and any exception from it, including the one raised when Stop closes socketWatch, ends
        /// the loop.
        /// </summary>
        private void WatchConnecting()
        {
            while (true)
            {
                Socket sokConnection;
                try
                {
                    sokConnection = socketWatch.Accept();
                }
                catch (Exception)
                {
                    return;//监听套接字已关闭 (Stop)
                }
                string strendpoint = sokConnection.RemoteEndPoint.ToString();
                string[] endpoints = strendpoint.Split(":".ToCharArray());
                lock (dict)//两个集合由接收线程、各客户端线程与 Stop 共用
                {
                    // If an entry for the same endpoint string is already present, the earlier
                    // socket stays in the map, but a thread is still started for the new one.
                    if (!dict.ContainsKey(sokConnection.RemoteEndPoint.ToString()))
                    {
                        dict.Add(sokConnection.RemoteEndPoint.ToString(), sokConnection);/*将与客户端连接的 网络套接字对象 socketConnection 添加到集合当中*/
                    }
                    // The thread is started while the lock is held, so even a connection that
                    // fails at once cannot run its cleanup, which also locks dict, until both
                    // entries are in place.
                    Thread thr = new Thread(RecMsg);                                        /*创建一个线程(内有死循环，无限接收当前客户端发来的消息)*/
                    thr.IsBackground = true;                                                /*将线程标记为后台线程*/
                    thr.Start(sokConnection);                                               /*线程开始,传入参数 socketConnection*/
                    if (!dictThread.ContainsKey(sokConnection.RemoteEndPoint.ToString()))
                    {
                        dictThread.Add(sokConnection.RemoteEndPoint.ToString(), thr);           /*将每个监控与客户端的连接对象添加到，放在集合当中，不断向集合内添加*/
                    }
                }
            }
        }          

        /// <summary>
        /// Serves one client until its socket fails. Each command is a 16-byte header made of a
        /// 4-byte marker, a 4-byte command code and 8 bytes that are read and discarded, followed
        /// by any command-specific payload. A read of the marker or command that returns fewer than
        /// 4 bytes is ignored, and the loop reads again from wherever the stream now stands.
        /// </summary>
        private void RecMsg(object sokConnectionparn)
        {
            Socket sokClient = sokConnectionparn as Socket;
            string sokendpoint = sokClient.RemoteEndPoint.ToString();
            string[] endpointes = sokendpoint.Split(":".ToCharArray());
            // NetworkStream does not buffer, so reads through it and direct sokClient.Receive
            // calls consume the same socket data in the order they are made.
            NetworkStream stream = new NetworkStream(sokClient);//按长度读满一段数据
            //每个连接各自的待发文件, 问询、发送与删除都只涉及本连接问到的文件
            string fileName = "";//GZHM_BOCOM13100000301_20130332113309.DAT
            // Both are set by command 0xF0000000 and read by 0xF0000001 (send) and 0xF0000007
            // (delete) on this connection only; before any query they hold an empty name and zero.
            int fileLength = 0;

            try
            {
                while (true)
                {
                    byte[] buffer = new byte[4];

                    int bytesRead = -1;
                    bytesRead = sokClient.Receive(buffer);//Receive  Socket方法
                    // Receive returns 0 only when the peer has shut down its side; throwing a
                    // SocketException sends that case through the same cleanup as a network error.
                    if (bytesRead == 0)
                        throw new SocketException((int)SocketError.ConnectionReset);//客户端已关闭连接

                    // BitConverter reads in machine byte order, so on a little-endian machine the
                    // marker bytes must arrive as 0x00, 0x55, 0xAA, 0xFF; any other 4-byte value
                    // is skipped without a reply.
                    if (bytesRead == 4 && BitConverter.ToUInt32(buffer, 0) == 0xFFAA5500)
                    {
                        bytesRead = sokClient.Receive(buffer);//Receive  Socket方法
                        if (bytesRead == 4)
                        {
                            uint command = BitConverter.ToUInt32(buffer, 0);
                            Utility.ReadBytes(stream, new byte[8], 8);//命令头其余 8 字节 (参数与长度)

                            // Query: after the OK reply a 64-byte answer follows, so the client
                            // receives 4 + 64 bytes.
                            if (command == 0xF0000000)
                            {
                                //0:问询文件
                                sokClient.Send(KYCommand.CommReplyOK);

                                fileName = "";
                                fileLength = 0;
                                DirectoryInfo folder = new DirectoryInfo(GZHM_filePath);
                                FileInfo[] files = folder.GetFiles();
                                foreach (FileInfo fs in files)
                                {                                   
                                    // Only names of at most 56 characters are offered, so the
                                    // ASCII name fits the 56-byte field of the reply; the first
                                    // file in GetFiles order that passes IsCanSendFile wins, and
                                    // GetFiles promises no particular order.
                                    if (fs.Name.Length < 57 && IsCanSendFile(fs))
                                    {
                                        fileName = fs.Name;
                                        fileLength = (int)fs.Length;

                                        break;
                                    }                                    
                                }

                                // Layout: bytes 0 to 3 are 0,0,0,1; bytes 4 to 7 hold the length
                                // in little-endian order (a 1000-byte file gives E8 03 00 00);
                                // bytes 8 to 63 hold the name padded with zeros. A zero-length
                                // file counts as no file and gets 64 zero bytes.
                                if (fileName != "" && fileLength != 0)
                                {
                                    byte[] ret = new byte[4] { 0, 0, 0, 1 };
                                    Array.Resize<byte>(ref ret, 64);
                                    Byte[] data = System.BitConverter.GetBytes(fileLength);
                                    System.Array.Copy(data, 0, ret, 4, 4);
                                    Byte[] file = System.Text.Encoding.ASCII.GetBytes(fileName);
                                    Array.Resize<byte>(ref file, 56);
                                    System.Array.Copy(file, 0, ret, 8, 56);
                                    sokClient.Send(ret);
                                }
                                else
                                {
                                    byte[] ret = new byte[64];
                                    sokClient.Send(ret);
                                }
                            }
                            else if (command == 0xF0000001)
                            {
                                //1:发送文件
                                sokClient.Send(KYCommand.CommReplyOK);
                                // Uses the name and length chosen by the last query on this
                                // connection; the bool result is not inspected, so a failed send
                                // leaves the client with only the OK reply.
                                SendFile(fileName, fileLength, sokClient);                               
                            }
                            else if (command == 0xF0000002)
                            {
                                 //2:接收文件
                            }
                            else if (command == 0xF0000003)
                            {
                                //3:1站勤请求
                                sokClient.Send(KYCommand.CommReplyOK);

                                // Reads a 14-byte payload and sends the same 14 bytes back
                                // unchanged.
                                byte[] byData = new Byte[14];
                                Utility.ReadBytes(stream, byData, byData.Length);
                                String strContent = System.Text.Encoding.ASCII.GetString(byData);

                                //服务器返回
                                sokClient.Send(byData);
                            }
                            else if (command == 0xF0000004)
                            {
                                //4:逐票数据
                                sokClient.Send(KYCommand.CommReplyOK);

                                // Reads a fixed 1536-byte block (1024 + 256 + 256) and has
                                // KYCommon.BuilderTells split it into teller entries. It replies
                                // with a 4-byte int counting the entries whose Teller is not
                                // empty.
                                Byte[] byData = new Byte[1024 + 256 + 256];
                                Utility.ReadBytes(stream, byData, byData.Length);
                                sokClient.Send(BitConverter.GetBytes(KYCommon.BuilderTells(byData).Count(t => t.Teller != "")));
                            }
                            else if (command == 0xF0000005)
                            {
                                //5:机具信息
                                sokClient.Send(KYCommand.CommReplyOK);

                                String mm = machineMac;
                                Byte[] bmm = System.Text.Encoding.ASCII.GetBytes(mm);
                                // The reply is always 24 bytes; the MAC text fills the start and
                                // the rest stays zero.
                                Byte[] omm = new Byte[12 + 6 + 6];
                                System.Array.Copy(bmm, 0, omm, 0, bmm.Length);
                                sokClient.Send(omm);
                            }
                            else if (command == 0xF0000006)
                            {
                               //6:反馈时钟
                               sokClient.Send(KYCommand.CommReplyOK);
                               byte[] bankCode = new byte[12];
                               // Reads a 12-byte payload and replies with the return value of
                               // Utility.ReadBytes as produced by BitConverter.GetBytes, not with
                               // the payload itself.
                               sokClient.Send(BitConverter.GetBytes(Utility.ReadBytes(stream, bankCode, bankCode.Length)));
                            }
                            else if (command == 0xF0000007)
                            {
                                //7:删除文件
                                sokClient.Send(KYCommand.CommReplyOK);

                                byte[] recvResult = new byte[4];
                                Utility.ReadBytes(stream, recvResult, recvResult.Length);
                                // The file chosen by this connection's last query is deleted only
                                // when the client reports exactly 1; any other value leaves it in
                                // place for a later query.
                                int nRecvResult = BitConverter.ToInt32(recvResult, 0);
                                if (nRecvResult == 1)
                                {
                                    File.Delete(GZHM_filePath + "\\" + fileName);
                                }
                            }
                            else
                            { 
                                // An unrecognised command gets the error reply, but the connection
                                // stays open for the next header.
                                sokClient.Send(KYCommand.CommReplyError);
                            }
                        } 
                    }
                }
            }
            catch (SocketException)
            {
                // Removal uses the endpoint captured when the thread started, because
                // RemoteEndPoint may not be readable on a failed or closed socket; the ContainsKey
                // checks make this harmless when Stop has already cleared the maps.
                lock (dict)
                {
                    if (dict.ContainsKey(sokendpoint))
                    {
                        dict.Remove(sokendpoint);
                    }
                    if (dictThread.ContainsKey(sokendpoint))
                    {
                        dictThread.Remove(sokendpoint);
                    }
                }
                sokClient.Close();
            }
            catch (Exception)
            {
                // Handles every other failure the same way, for example IO errors from the file
                // commands. A ThreadAbortException from Stop's Abort also lands here, and the
                // runtime rethrows it at the end of the block, so the thread still ends after
                // cleaning up.
                lock (dict)
                {
                    if (dict.ContainsKey(sokendpoint))
                    {
                        dict.Remove(sokendpoint);/*如果套接字通信失败，则将此客户端对象从集合container中移除*/
                    }
                    if (dictThread.ContainsKey(sokendpoint))
                    {
                        dictThread.Remove(sokendpoint);/*同上*/
                    }
                }
                sokClient.Close();
            }

        }

        /// <summary>
        /// Sockets are closed and both maps cleared under the lock, and the thread list is copied
        /// first because clearing empties it. The aborts run after the lock is released, so the
        /// RecMsg threads woken by their closed sockets can take it in their cleanup. Closing
        /// socketWatch makes Accept throw so WatchConnecting returns, and the Abort covers the case
        /// where it has not yet done so.
        /// </summary>
        public void Stop()
        {
            //先取下两个集合的副本: 关闭套接字后, RecMsg 线程会从集合中移除自己
            List<KeyValuePair<string, Thread>> threads;
            lock (dict)
            {
                threads = new List<KeyValuePair<string, Thread>>(dictThread);
                foreach (KeyValuePair<string, Socket> kvp in new List<KeyValuePair<string, Socket>>(dict))
                {
                    kvp.Value.Close();
                }
                dict.Clear();
                dictThread.Clear();
            }
            foreach (KeyValuePair<string, Thread> kvp in threads)
            {
                kvp.Value.Abort();
            }
            if (socketWatch != null)
            {
                socketWatch.Close();
            }
            if (threadWatch != null)
            {
                threadWatch.Abort();
            }
            IsRunning = false;            
        }

        /// <summary>
        /// Decides whether a folder entry may be offered; only the exact upper-case extensions
        /// .FSN, .DAT and .KY0 qualify. When the name before the extension is exactly 10
        /// characters, it is read as a yyyyMMddHH number and passes only if smaller than that value
        /// for the time ten minutes ago. At 14:05 that hour is 13, so a file stamped with hour 13
        /// of the same day waits while hour 12 passes. Ten-character names that are not numbers,
        /// and names of any other length, always pass.
        /// </summary>
        private bool IsCanSendFile(FileInfo file)
        {
            string fsextend = Path.GetExtension(GZHM_filePath + "\\" + file.Name);
            if (fsextend == ".FSN" || fsextend == ".DAT" || fsextend == ".KY0")
            {
                string fsnameno = Path.GetFileNameWithoutExtension(GZHM_filePath + "\\" + file.Name);
                if (fsnameno.Length == 10)
                {
                    try
                    {
                        DateTime dt  = DateTime.Now;
                        // Subtracting ten minutes moves the cutoff back an hour during the first
                        // ten minutes of each hour, so a file for the hour just ended is held
                        // until ten minutes past.
                        dt = dt.AddMinutes(-10);

                        int now = int.Parse(dt.ToString("yyyyMMddHH"));

                        int zhongcha = int.Parse(fsnameno);
                        if (zhongcha < now)
                            return true;
                        else
                            return false;
                    }
                    catch (Exception)
                    {
                        return true;
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Streams a file chosen by the query to the client. Each known extension has a header size
        /// (plus) and a record size. Files larger than 1000 records plus the header go out as the
        /// header followed by chunks of 1000 records, and smaller ones in a single send. Returns
        /// false, without sending anything, for any other extension, and returns false on any
        /// exception.
        /// </summary>
        private bool SendFile(string file, int len, Socket networkStream)
        {
            bool ret = true;

            try
            {
                string fsextend = Path.GetExtension(GZHM_filePath + "\\" + file);
                int file_record_size = 0;
                int plus = 0;
                if (fsextend == ".FSN")
                {
                    file_record_size = 1644;
                    plus = 32;
                }
                else if (fsextend == ".DAT")
                {
                    file_record_size = 1632;
                    plus = 12;
                }
                else if (fsextend == ".KY0")
                {
                    file_record_size = 2156;
                    plus = 32;
                }

                if (plus != 0 && file_record_size != 0)
                {
                    // For .DAT the limit is 1632 * 1000 + 12 = 1,632,012 bytes.
                    if (len > file_record_size * 1000 + plus)
                    {
                        // Ceiling division over the data after the header: a .DAT file of
                        // 3,264,012 bytes gives (3,264,000 + 1,631,999) / 1,632,000 = 2 chunks.
                        int count = (len - plus + (file_record_size * 1000 - 1)) / (file_record_size * 1000);
                        byte[] rest = new byte[file_record_size * 1000];
                        using (FileStream fu = new FileStream(GZHM_filePath + "\\" + file, FileMode.Open, FileAccess.Read))
                        {
                            // Only the header is read first, so every following chunk starts on a
                            // record boundary; each Send uses the byte count actually read.
                            int headLength = fu.Read(rest, 0, plus);
                            networkStream.Send(rest, 0, headLength, SocketFlags.None);

                            for (int i = 0; i < count; i++)
                            {
                                // The last chunk is usually shorter, and rs trims the buffer to
                                // the bytes actually read.
                                int leng = fu.Read(rest, 0, rest.Length);
                                byte[] rs = new byte[leng];
                                System.Array.Copy(rest, 0, rs, 0, leng);
                                networkStream.Send(rs);
                            }
                            fu.Close();
                        }
                    }
                    else
                    {
                        // The whole file, by the length recorded at query time, is read with one
                        // Read call and sent in one Send.
                        byte[] rest = new byte[len];
                        using (FileStream fu = new FileStream(GZHM_filePath + "\\" + file, FileMode.Open, FileAccess.Read))
                        {
                            fu.Read(rest, 0, rest.Length);
                            fu.Close();
                        }

                        networkStream.Send(rest);
                    }
                }
                else
                {
                    ret = false;
                }
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }
    }
}
