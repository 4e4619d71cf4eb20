/*
 * Acts as a single-threaded TCP server that hands out queued data files from the "GZHM files"
 * folder next to the executable and answers a small set of numbered commands. Start launches
 * Listen on a background thread. Listen accepts one connection at a time, reads a 16-byte header
 * as four 4-byte fields, dispatches exactly one command and then closes the connection. Because
 * every command arrives on a new connection, state carries across commands in the fileName,
 * fileLength and dtStart fields. Command 0 picks a file, command 1 streams it through SendFile,
 * and command 7 deletes it on success; a file left behind is moved to the err folder by the next
 * command 0.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ObneDor.TcpServer;
using ObneDor.TcpServer.Common;

namespace BraveVan
{
    /// <summary>
    /// TCP服务器端
    /// </summary>
    public class kyTcpServerSync
    {
        private TcpListener _tcpListener;
        private Thread _listenThread;
        /// <summary>
        /// Guards Start against launching a second listen thread. It is cleared by Stop, or by
        /// Listen when the listener fails with a SocketException.
        /// </summary>
        private bool threadRunStatus;
        /// <summary>
        /// Set by command 0 together with fileName and used by command 1 as the number of bytes to
        /// send. It stays 0 when no file qualifies.
        /// </summary>
        private int fileLength;
        /// <summary>
        /// Stamped when command 1 starts; command 7 reports the elapsed time since then.
        /// </summary>
        private DateTime dtStart;
        private string GZHM_filePath = Application.StartupPath + "\\GZHM files";
        /// <summary>
        /// errFile lies inside GZHM_filePath, so creating it also creates the parent folder.
        /// </summary>
        private string errFile = Application.StartupPath + @"\GZHM files\err";
        /// <summary>
        /// Name of the file last offered by command 0, relative to GZHM_filePath. Commands 1 and 7
        /// act on it, and it stays empty when no file qualified.
        /// </summary>
        private string fileName = "";

        /// <summary>
        /// 端口
        /// </summary>
        public int port = 1000;
        /// <summary>
        /// 机器Mac地址
        /// </summary>
        public string machineMac = "";

        public kyTcpServerSync()
        {
            // Directory.CreateDirectory creates missing parent folders too, so both folders exist
            // once construction succeeds.
            if (!Directory.Exists(errFile))
            {
                Directory.CreateDirectory(errFile);
            } 
        }

        /// <summary>
        /// 启动监听
        /// </summary>
        public void Start()
        {
            // The listener is created once and reused, so a Start after Stop or after a failed
            // listen calls Start again on the same TcpListener.
            if (_tcpListener == null)
            {
                _tcpListener = new TcpListener(IPAddress.Any, port);
            }
            if (!threadRunStatus)
            {
                _listenThread = new Thread(new ThreadStart(Listen));
                threadRunStatus = true;
                _listenThread.Start();
            }
            if (!Directory.Exists(GZHM_filePath))
            {
                Directory.CreateDirectory(GZHM_filePath);
            }
        }

        /// <summary>
        /// 停止监听
        /// </summary>
        public void Stop()
        {
            if (_tcpListener != null)
            {
                _tcpListener.Stop();
                // Stopping the listener first makes the blocked AcceptTcpClient call fail; the
                // thread is then aborted, and clearing the flag lets a later Start create a new
                // thread.
                _listenThread.Abort();
                threadRunStatus = false;
            }
        }

        /// <summary>
        /// 主线程
        /// </summary>
        private void Listen()
        {
            try
            {
                //开始监听
                _tcpListener.Start();

                // Connections are served strictly one after another: the next AcceptTcpClient call
                // runs only after the current command finishes.
                while (true)
                {
                    TcpClient tcpClient = null;
                    try
                    {
                        //读数据
                        byte[] _bufferReceiveHader = new byte[4];
                        byte[] _bufferReceiveCommand = new byte[4];
                        byte[] _bufferReceiveLegth = new byte[4];
                        byte[] _bufferReceiveRetLength = new byte[4];
                        //通过Accept请求
                        tcpClient = _tcpListener.AcceptTcpClient();
                        //通过Skcket.GetStream获取NetworkStream
                        NetworkStream networkStream = tcpClient.GetStream();
                        if (networkStream.CanRead)
                        {
                            // The 4-byte header and command are byte-reversed by
                            // Utility.ReverseBytes before being compared with the KYCommand
                            // constants.
                            int iRead = networkStream.Read(_bufferReceiveHader, 0, 4);
                            _bufferReceiveHader = Utility.ReverseBytes(_bufferReceiveHader);
                            if (!Utility.CompareBytes(_bufferReceiveHader, KYCommand.CommHeader))
                            {
                                Utility.Write2Log("_header错误");
                                continue;
                            }
                            iRead = networkStream.Read(_bufferReceiveCommand, 0, 4);
                            _bufferReceiveCommand = Utility.ReverseBytes(_bufferReceiveCommand);
                            if (4 != iRead)
                            {
                                Utility.Write2Log("_command错误");
                                continue;
                            }
                            iRead = networkStream.Read(_bufferReceiveLegth, 0, 4);
                            if (4 != iRead)
                            {
                                Utility.Write2Log("_length错误");
                                continue;
                            }
                            iRead = networkStream.Read(_bufferReceiveRetLength, 0, 4);
                            if (4 != iRead)
                            {
                                Utility.Write2Log("_retLength错误");
                                continue;
                            }
                            //客户端请求命令0 获取文件信息
                            if (Utility.CompareBytes(_bufferReceiveCommand, KYCommand.Comm0))
                            {
                                if (networkStream.CanWrite)
                                {
                                    networkStream.Write(KYCommand.CommReplyOK, 0, 4);
                                }
                                // A file still present from an earlier command 0 was not deleted
                                // by a successful command 7, so it is moved aside as name + ".err"
                                // before a new file is chosen.
                                if (fileName != "" && File.Exists(GZHM_filePath + @"\" + fileName))
                                {
                                    string fname = Path.GetFileName(fileName);
                                    File.Move(GZHM_filePath + @"\" + fileName, errFile + "\\" + fname + ".err");
                                }
                                if (networkStream.CanWrite)
                                {
                                    // The file fields are cleared before the scan, so when nothing
                                    // qualifies, command 1 sends nothing and command 7 refers to
                                    // no file.
                                    fileName = "";
                                    fileLength = 0;
                                    DirectoryInfo folder = new DirectoryInfo(GZHM_filePath);
                                    FileInfo[] files = folder.GetFiles();
                                    foreach (FileInfo file in files)
                                    {
                                        // Only names shorter than 57 characters can fit the
                                        // 56-byte name field. The first qualifying file in
                                        // GetFiles order wins, and that order is not guaranteed.
                                        if (file.Name.Length < 57 && IsCanSendFile(file))
                                        {
                                            fileName = file.Name;
                                            fileLength = (int)file.Length;
                                            break;
                                        }
                                    }
                                    // An empty (zero-length) file is never offered, because
                                    // fileLength must also be nonzero.
                                    if (fileName != "" && fileLength != 0)
                                    {
                                        byte[] ret = { 0x00, 0x00, 0x00, 0x01 };
                                        byte[] retInfo = (byte[])ret.Clone();
                                        // Result: 64 bytes where bytes 0..3 come from ret, 4..7
                                        // hold the length from BitConverter, and 8..63 hold the
                                        // ASCII name, truncated or null-padded to 56 bytes.
                                        Array.Resize<byte>(ref retInfo, 64);
                                        byte[] lengthByte = BitConverter.GetBytes(fileLength);
                                        Array.Copy(lengthByte, 0, retInfo, 4, 4);
                                        byte[] nameByte = Encoding.ASCII.GetBytes(fileName);
                                        Array.Resize<byte>(ref nameByte, 56);
                                        Array.Copy(nameByte, 0, retInfo, 8, 56);
                                        networkStream.Write(retInfo, 0, 64);
                                    }
                                    else
                                    {
                                        // 64 zero bytes tell the client that no file is ready.
                                        byte[] retInfo = new byte[64];
                                        networkStream.Write(retInfo, 0, 64);
                                    }
                                }
                            }//客户端请求命令1 发送文件数据
                            else if (Utility.CompareBytes(_bufferReceiveCommand, KYCommand.Comm1))
                            {
                                dtStart = DateTime.Now;
                                if (networkStream.CanWrite)
                                {
                                    networkStream.Write(KYCommand.CommReplyOK, 0, 4);
                                }
                                if (networkStream.CanWrite)
                                {
                                    // Sends the file chosen by the most recent command 0, from an
                                    // earlier connection. The 4-byte length fields read from this
                                    // request are not consulted.
                                    SendFile(fileName, fileLength, networkStream);
                                }
                            }//客户端请求命令3 时间同步
                            else if (Utility.CompareBytes(_bufferReceiveCommand, KYCommand.Comm3))
                            {
                                if (networkStream.CanWrite)
                                {
                                    networkStream.Write(KYCommand.CommReplyOK, 0, 4);
                                }
                                byte[] buf = null;
                                if (networkStream.CanRead)
                                {
                                    buf = new byte[14];
                                    // The 14-byte timestamp is logged and then written back
                                    // unchanged, which is the echo the client compares against.
                                    Utility.ReadBytes(networkStream, buf, 14);
                                    string strBuf = Encoding.ASCII.GetString(buf);
                                    Utility.Write2Log(strBuf);
                                }
                                if (networkStream.CanWrite)
                                {
                                    if (buf != null)
                                        networkStream.Write(buf, 0, 14);
                                }
                            }//客户端请求命令4 下载CounterList数据
                            else if (Utility.CompareBytes(_bufferReceiveCommand, KYCommand.Comm4))
                            {
                                if (networkStream.CanWrite)
                                {
                                    networkStream.Write(KYCommand.CommReplyOK, 0, 4);
                                }
                                byte[] bufRecCounterList = null;
                                int tellCount = 0;
                                if (networkStream.CanRead)
                                {
                                    bufRecCounterList = new byte[1536];
                                    Utility.ReadBytes(networkStream, bufRecCounterList, 1536);
                                    // Exactly 1536 bytes are read and parsed by
                                    // KYCommon.BuilderTells; the reply is the number of entries
                                    // whose Teller is not empty.
                                    tellCount = KYCommon.BuilderTells(bufRecCounterList).Count(t => t.Teller != "");
                                }
                                if (networkStream.CanWrite)
                                {
                                    networkStream.Write(BitConverter.GetBytes(tellCount), 0, 4);
                                }
                            }//客户端请求命令5 获取机器的Mac
                            else if (Utility.CompareBytes(_bufferReceiveCommand, KYCommand.Comm5))
                            {
                                if (networkStream.CanWrite)
                                {
                                    networkStream.Write(KYCommand.CommReplyOK, 0, 4);
                                    string strMac = machineMac;
                                    byte[] bufMac = System.Text.Encoding.ASCII.GetBytes(strMac);
                                    byte[] buf24 = new byte[24];
                                    // An identifier longer than 24 ASCII bytes makes Array.Copy
                                    // throw. The catch-all below swallows that, and the connection
                                    // closes without a payload.
                                    Array.Copy(bufMac, 0, buf24, 0, bufMac.Length);
                                    networkStream.Write(buf24, 0, 24);
                                }
                            }//客户端请求命令6 设置银行参数
                            else if (Utility.CompareBytes(_bufferReceiveCommand, KYCommand.Comm6))
                            {
                                if (networkStream.CanWrite)
                                {
                                    networkStream.Write(KYCommand.CommReplyOK, 0, 4);
                                }
                                if (networkStream.CanRead)
                                {
                                    byte[] bankCode = new byte[12];
                                    // The reply is the int returned by Utility.ReadBytes for the
                                    // 12-byte read; the 12 bytes themselves are not kept.
                                    networkStream.Write(BitConverter.GetBytes(Utility.ReadBytes(networkStream, bankCode, 12)), 0, 4);
                                }
                            }//客户端请求命令7 下载文件成功后，通知服务器下面的动作
                            else if (Utility.CompareBytes(_bufferReceiveCommand, KYCommand.Comm7))
                            {
                                // Time from the last command 1 to this command; it is meaningless
                                // if no command 1 has been handled since startup.
                                TimeSpan timeConsume = DateTime.Now - dtStart;
                                if (networkStream.CanWrite)
                                {
                                    networkStream.Write(KYCommand.CommReplyOK, 0, 4);
                                }
                                if (networkStream.CanRead)
                                {
                                    byte[] buffer = new byte[4];
                                    Utility.ReadBytes(networkStream, buffer, buffer.Length);
                                    // A flag of 1 deletes the offered file. Any other value leaves
                                    // it, and the next command 0 moves it to the err folder.
                                    if (BitConverter.ToInt32(buffer, 0) == 1)
                                    {
                                        File.Delete(GZHM_filePath + @"\" + fileName);
                                    }
                                }
                                Console.Write(timeConsume.TotalSeconds + Environment.NewLine);
                            }
                            else
                            {
                                if (networkStream.CanWrite)
                                {
                                    // Commands that match no handled constant get the
                                    // CommReplyError status and no payload.
                                    networkStream.Write(KYCommand.CommReplyError, 0, 4);
                                }
                            }
                        }
                    }
                    catch
                    { }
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
                Utility.Write2Log(ex.Message);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 文件是否符合传输要求
        /// </summary>
        /// <param name="file">文件信息</param>
        /// <returns>返回bool</returns>
        private bool IsCanSendFile(FileInfo file)
        {
            // Accepts only the four listed extensions, compared case-sensitively, so ".fsn" is
            // rejected. A 12-character base name is read as a yyyyMMddHHmm number and must be at
            // least 10 minutes old; names of any other length pass without an age check.
            bool bResult = false;
            string strFilePath = GZHM_filePath + @"\" + file.Name;
            string strExtension = Path.GetExtension(strFilePath);
            if (strExtension == ".FSN" || strExtension == ".DAT"
                || strExtension == ".KY0" || strExtension == ".KY1")
            {
                string strFileNameWithoutEx = Path.GetFileNameWithoutExtension(strFilePath);
                if (strFileNameWithoutEx.Length == 12)
                {
                    try
                    {
                        DateTime date = DateTime.Now.AddMinutes(-10);
                        // Example: for a current time of 12:30, the target is the same day's
                        // number ending in 1220, and a file named with 1219 or earlier qualifies.
                        long dateTarget = long.Parse(date.ToString("yyyyMMddHHmm"));
                        long dateFileName = long.Parse(strFileNameWithoutEx);
                        if (dateFileName < dateTarget)
                        {
                            bResult = true;
                        }
                        else
                        {
                            bResult = false;
                        }
                    }
                    catch (Exception exDate)
                    {
                        // A 12-character name that is not all digits makes long.Parse throw, and
                        // the file is then accepted.
                        bResult = true;
                    }
                }
                else
                {
                    bResult = true;
                }
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// 向客户端发文件
        /// </summary>
        /// <param name="file">发送的文件</param>
        /// <param name="networkStream">NetworkStream</param>
        /// <returns></returns>
        private bool SendFile(string file, int len, NetworkStream networkStream)
        {
            bool bResult = true;
            try
            {
                // The extension sets both the fixed header size and the record size; chunks are
                // built from 1000 records.
                string strExtension = Path.GetExtension(GZHM_filePath + @"\" + file);
                int iRecLengh = 0;
                int iHeaderLength = 0;
                if (strExtension == ".FSN")
                {
                    iRecLengh = 1644;
                    iHeaderLength = 32;
                }
                else if (strExtension == ".DAT")
                {
                    iRecLengh = 1632;
                    iHeaderLength = 12;
                }
                else if (strExtension == ".KY0")
                {
                    iRecLengh = 2156; //550*4+4(被引用数据)
                    iHeaderLength = 32;
                }
                else if (strExtension == ".KY1")
                {
                    iRecLengh = 1768;//392 * 4 + 0(被引用数据)
                    iHeaderLength = 12;
                }
                if (iHeaderLength != 0 && iRecLengh != 0)
                {
                    // Files larger than 1000 records plus the header are streamed in chunks;
                    // smaller ones are read whole into one buffer.
                    if (len > (iRecLengh * 1000) + iHeaderLength)
                    {
                        // Ceiling division over the record area. Example for .FSN with len
                        // 3,300,032: (3,300,032 − 32 + 1,643,999) / 1,644,000 = 3 chunks, namely
                        // two full chunks of 1,644,000 and one of 12,000 bytes.
                        int iTotal = (len - iHeaderLength + ((iRecLengh * 1000) - 1)) / (iRecLengh * 1000);
                        byte[] buf = new byte[iRecLengh * 1000];
                        using (FileStream fs = new FileStream(GZHM_filePath + @"\" + fileName, FileMode.Open, FileAccess.Read))
                        {
                            fs.Read(buf, 0, iHeaderLength);
                            networkStream.Write(buf, 0, iHeaderLength);
                            for (int i = 0; i < iTotal; i++)
                            {
                                int iRead = fs.Read(buf, 0, buf.Length);
                                // Only the bytes actually read are sent, so the last, shorter
                                // chunk does not pad the stream.
                                networkStream.Write(buf, 0, iRead);
                            }
                            fs.Close();
                        }
                    }
                    else
                    {
                        byte[] buf = new byte[len];
                        using (FileStream fs = new FileStream(GZHM_filePath + @"\" + fileName, FileMode.Open, FileAccess.Read))
                        {
                            fs.Read(buf, 0, buf.Length);
                            fs.Close();
                        }
                        networkStream.Write(buf, 0, buf.Length);
                    }
                }
                else
                {
                    // Unknown extensions send nothing to the client after the OK status.
                    bResult = false;
                }
            }
            catch (Exception ex)
            {
                bResult = false;
            }
            return bResult;
        }
    }
}
