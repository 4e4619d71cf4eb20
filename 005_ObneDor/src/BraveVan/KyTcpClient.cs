/*
 * Acts as the client side of a framed request/reply protocol over a single TCP connection. Each
 * SendCommN method follows the same steps. If not yet connected it calls Connect, writes a fixed
 * 16-byte header, reads a 4-byte reply, and only when that reply equals KYCommand.CommReplyOK does
 * it exchange the command's payload. _tcpClient, _ns and _bConnected are shared by every method.
 * The server in this document closes each connection after handling one command, so a caller has
 * to call Close between commands; the next SendComm call then reconnects.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ObneDor.TcpServer;
using ObneDor.TcpServer.Common;

namespace BraveVan
{
    /// <summary>
    /// TCP客户端
    /// </summary>
    public class KyTcpClient
    {
        /// <summary>
        /// 接收超时设置，单位毫秒
        /// </summary>
        private const int ReceiveTimeOut = 20000;
        /// <summary>
        /// 读超时设置，单位毫秒
        /// </summary>
        private const int ReadTimeout = 20000;//毫秒
        /// <summary>
        /// 发送超时设置，单位毫秒
        /// </summary>
        private const int SendTimeOut = 20000;

        /// <summary>
        /// Created by Connect and released by Close; every SendComm method reads and writes through
        /// the single _ns stream taken from this client.
        /// </summary>
        private TcpClient _tcpClient;
        private NetworkStream _ns;
        private string _ip;
        private int _iPort;
        /// <summary>
        /// Only Connect sets this to true and only Close clears it. Every SendComm method calls
        /// Connect only when it is false.
        /// </summary>
        private bool _bConnected;

        /// <summary>
        /// 构造函数
        /// </summary>
        public KyTcpClient()
        { }

        /// <summary>
        /// IP地址
        /// </summary>
        public string IP
        {
            get { return _ip; }
            set { _ip = value; }
        }
        /// <summary>
        /// 端口
        /// </summary>
        public int Port
        {
            get { return _iPort; }
            set { _iPort = value; }
        }

        /// <summary>
        /// 是否已连接
        /// </summary>
        public bool bConnected
        {
            // Setting this to false forces the next SendComm call to open a fresh connection.
            // Setting it to true skips Connect, so it should only be true while _ns belongs to a
            // live connection.
            get { return _bConnected; }
            set { _bConnected = value; }
        }

        /// <summary>
        /// 建立连接
        /// </summary>
        public void Connect()
        {
            try
            {
                _tcpClient = new TcpClient();
                // Set before Connect so the 1,048,576-byte (1 MiB) buffer applies to the socket
                // from the start; large file downloads read in chunks of this size.
                _tcpClient.ReceiveBufferSize = 1048576;
                // IPAddress.Parse accepts only a literal address, so a host name throws
                // FormatException. A refused or unreachable endpoint throws SocketException; both
                // reach the caller.
                _tcpClient.Connect(IPAddress.Parse(_ip), _iPort);
                //设置接收超时
                _tcpClient.ReceiveTimeout = ReceiveTimeOut;
                //设置发送超时
                _tcpClient.SendTimeout = SendTimeOut;
                _ns = _tcpClient.GetStream();
                // With a 20,000 ms read timeout, a Read that gets no data in time throws
                // IOException rather than returning 0.
                _ns.ReadTimeout = ReadTimeout;
                // Assigned last, so an exception anywhere above leaves the flag unchanged and the
                // next SendComm call tries Connect again.
                _bConnected = _tcpClient.Connected;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void Close()
        {
            // The null checks let Close run before any Connect. The fields are not cleared, but
            // _bConnected becomes false, so the next SendComm call replaces them through Connect.
            if (_ns != null)
            {
                _ns.Dispose();
                _ns.Close();
            }
            if (_tcpClient != null)
            {
                _tcpClient.Close();
            }
            _bConnected = false;
        }

        /// <summary>
        /// 发送命令 0 获取文件信息
        /// </summary>
        /// <param name="iFileLength">返回的文件长度</param>
        /// <param name="strFileName">返回的文件名</param>
        /// <returns>bool</returns>
        public bool SendComm0(out int iFileLength, out string strFileName)
        {
            // Lazy connect: a failure inside Connect propagates before any output parameter is
            // assigned.
            if (!_bConnected)
            {
                Connect();
            }
            // Outputs and result start at their failure values, so a reply other than CommReplyOK
            // returns false with length 0 and an empty name.
            bool bResult = false;
            iFileLength = 0;
            strFileName = "";
            try
            {
                //Header
                if (_ns.CanWrite)
                {
                    // The header bytes are sent exactly as listed; the headers of the other
                    // commands differ from this one and from each other.
                    byte[] sendData = { 0x00, 0x55, 0xaa, 0xff, 0x00, 0x00, 0x00, 0xF0, 0x00, 0x00, 0x00, 0x00, 0x40, 0x00, 0x00, 0x00 };
                    _ns.Write(sendData, 0, sendData.Length);
                }
                if (_ns.CanRead)
                {
                    byte[] respondData = new byte[4];
                    // The 4-byte status must match CommReplyOK before the 64-byte info block is
                    // read; otherwise nothing more is consumed from the stream.
                    Utility.ReadBytes(_ns, respondData, 4);
                    if (Utility.CompareBytes(respondData, KYCommand.CommReplyOK))
                    {
                        byte[] bufferFileInfo = new byte[64];
                        Utility.ReadBytes(_ns, bufferFileInfo, 64);
                        // Block layout, matching what the server writes: bytes 4..7 hold the
                        // length in BitConverter's machine byte order, and bytes 8..63 hold the
                        // ASCII name, null-padded.
                        iFileLength = BitConverter.ToInt32(bufferFileInfo, 4);
                        if (Utility.CompareBytes(bufferFileInfo, KYCommand.Return0))
                        {
                            strFileName = "";
                        }
                        else
                        {
                            // Example: a name of 7 characters arrives followed by 49 null bytes;
                            // Replace strips the nulls and Trim removes surrounding spaces,
                            // leaving the 7 characters.
                            strFileName = System.Text.Encoding.ASCII.GetString(bufferFileInfo, 8, 56).Replace("\0", "").Trim();
                        }
                        bResult = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// 发送命令 1 下载文件
        /// </summary>
        /// <param name="fileName">要下载的文件名</param>
        /// <param name="iLength">要下载的文件长度</param>
        /// <param name="fileBuffer">下载的byte[]</param>
        /// <returns>bool</returns>
        public bool SendComm1(string fileName, int iLength, out byte[] fileBuffer)
        {
            if (!_bConnected)
            {
                Connect();
            }
            bool bResult = false;
            // Allocated before any I/O, so even on a false return the caller receives a zeroed
            // array of iLength bytes. A negative iLength throws OverflowException here.
            fileBuffer = new byte[iLength];
            try
            {
                //Header
                if (_ns.CanWrite)
                {
                    byte[] sendData = { 0x00, 0x55, 0xaa, 0xff, 0x01, 0x00, 0x00, 0xF0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                    byte[] lengthData = BitConverter.GetBytes(iLength);
                    // The requested length goes into header bytes 12..15; the rest of the header
                    // is the fixed command-1 pattern.
                    Array.Copy(lengthData, 0, sendData, 12, 4);
                    _ns.Write(sendData, 0, sendData.Length);
                }
                if (_ns.CanRead)
                {
                    byte[] respondData = new byte[4];
                    Utility.ReadBytes(_ns, respondData, 4);
                    if (Utility.CompareBytes(respondData, KYCommand.CommReplyOK))
                    {
                        //接收数据
                        byte[] bufferFile = new byte[iLength];
                        int iRead = 0;
                        int iStart = 0;
                        while (iStart < iLength)
                        {
                            // Each pass allocates only the bytes still missing, so a read can
                            // never run past fileBuffer. Example: with iLength 3000, a first read
                            // of 1460 sets iStart to 1460, and the next buffer is 1540 bytes.
                            bufferFile = new byte[iLength - iStart];
                            iRead = _ns.Read(bufferFile, 0, bufferFile.Length);
                            // Read returns 0 only when the peer has closed the connection; that is
                            // treated as failure. A stalled peer instead hits the 20 s read
                            // timeout and throws IOException.
                            if (iRead <= 0)
                            {
                                throw new Exception("网速过慢");
                            }
                            Array.Copy(bufferFile, 0, fileBuffer, iStart, iRead);
                            iStart += iRead;
                        }
                        bResult = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// 发送命令 1 下载文件到文件
        /// </summary>
        /// <param name="fileName">要下载的文件名</param>
        /// <param name="iLength">要下载的文件长度</param>
        /// <returns>bool</returns>
        public bool SendComm1(string fileName, int iLength)
        {
            // Captured before connecting, so the time printed in finally includes connect time and
            // is printed even when the transfer throws.
            DateTime dateStart = DateTime.Now;
            if (!_bConnected)
            {
                Connect();
            }
            bool bResult = false;
            try
            {
                //Header
                if (_ns.CanWrite)
                {
                    byte[] sendData = { 0x00, 0x55, 0xaa, 0xff, 0x01, 0x00, 0x00, 0xF0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                    byte[] lengthData = BitConverter.GetBytes(iLength);
                    Array.Copy(lengthData, 0, sendData, 12, 4);
                    _ns.Write(sendData, 0, sendData.Length);
                }
                if (_ns.CanRead)
                {
                    byte[] respondData = new byte[4];
                    Utility.ReadBytes(_ns, respondData, 4);
                    if (Utility.CompareBytes(respondData, KYCommand.CommReplyOK))
                    {
                        //接收数据
                        byte[] bufferFile = new byte[1024 * 1024];
                        int iRead = 0;
                        // FileMode.Create truncates any existing file. If the transfer throws
                        // partway, the using block closes the file and the bytes already written
                        // stay on disk.
                        using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                        {
                            int iStart = 0;
                            while (iStart < iLength)
                            {
                                iRead = 0;
                                // Each read takes whatever has arrived, up to 1 MiB, and appends
                                // it straight to the file, so memory use does not grow with
                                // iLength.
                                iRead = _ns.Read(bufferFile, 0, bufferFile.Length);
                                //当已经读取的文件长度等于文件数据，退出Read操作
                                if (iRead > 0)
                                {
                                    //写数据流到本地文件
                                    fs.Write(bufferFile, 0, iRead);
                                    iStart += iRead;
                                }
                                else
                                {
                                    throw new Exception("网速过慢");
                                }
                            }
                        }
                        bResult = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                TimeSpan recTimeSpan = DateTime.Now - dateStart;
                Console.Write(recTimeSpan.TotalSeconds + Environment.NewLine);
            }
            return bResult;
        }

        /// <summary>
        /// 发送命令 2 根据日期获取文件名
        /// </summary>
        /// <param name="strDateTime">日期</param>
        /// <param name="fileName">返回的文件名</param>
        /// <returns>bool</returns>
        public bool SendComm2(string strDateTime, out string fileName)
        {
            if (!_bConnected)
            {
                Connect();
            }
            bool bResult = false;
            fileName = "";
            try
            {
                //Header
                if (_ns.CanWrite)
                {
                    byte[] sendData = { 0x00, 0x55, 0xaa, 0xff, 0x02, 0x00, 0x00, 0xF0, 0x00, 0x00, 0x00, 0x00, 0x40, 0x00, 0x00, 0x00 };
                    _ns.Write(sendData, 0, sendData.Length);
                }
                if (_ns.CanRead)
                {
                    byte[] respondData = new byte[4];
                    Utility.ReadBytes(_ns, respondData, 4);
                    if (Utility.CompareBytes(respondData, KYCommand.CommReplyOK))
                    {
                        // The date string is sent only after the OK status, as raw ASCII with no
                        // length prefix or terminator; its byte count is whatever the string
                        // encodes to.
                        byte[] dateData = System.Text.Encoding.ASCII.GetBytes(strDateTime);
                        _ns.Write(dateData, 0, dateData.Length);
                        byte[] bufferFileInfo = new byte[64];
                        Utility.ReadBytes(_ns, bufferFileInfo, 64);
                        // The reply uses the same 64-byte layout as command 0, but only the name
                        // at offset 8 is extracted here.
                        if (Utility.CompareBytes(bufferFileInfo, KYCommand.Return0))
                        {
                            fileName = "";
                        }
                        else
                        {
                            fileName = System.Text.Encoding.ASCII.GetString(bufferFileInfo, 8, 56).Replace("\0", "").Trim();
                        }
                        bResult = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// 发送命令 3 时间同步
        /// </summary>
        /// <returns>bool</returns>
        public bool SendComm3()
        {
            if (!_bConnected)
            {
                Connect();
            }
            bool bResult = false;
            try
            {
                //Header
                if (_ns.CanWrite)
                {
                    byte[] sendData = { 0x00, 0x55, 0xaa, 0xff, 0x03, 0x00, 0x00, 0xF0, 0x0E, 0x00, 0x00, 0x00, 0x0E, 0x00, 0x00, 0x00 };
                    _ns.Write(sendData, 0, sendData.Length);
                }
                if (_ns.CanRead)
                {
                    byte[] respondData = new byte[4];
                    Utility.ReadBytes(_ns, respondData, 4);
                    if (Utility.CompareBytes(respondData, KYCommand.CommReplyOK))
                    {
                        // Local time as 14 ASCII digits, which matches the 14-byte echo buffer;
                        // success requires the server to send back exactly the same bytes, and the
                        // server in this document does echo them.
                        byte[] sendTime = Encoding.ASCII.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmss"));
                        _ns.Write(sendTime, 0, sendTime.Length);
                        byte[] recTime = new byte[14];
                        Utility.ReadBytes(_ns, recTime, 14);
                        if (Utility.CompareBytes(sendTime, recTime))
                        {
                            bResult = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// 发送命令 4 设置柜台
        /// </summary>
        /// <returns>bool</returns>
        public bool SendComm4(byte[] counterList, int userCnt)
        {
            if (!_bConnected)
            {
                Connect();
            }
            bool bResult = false;
            try
            {
                //Header
                if (_ns.CanWrite)
                {
                    byte[] sendData = { 0x00, 0x55, 0xaa, 0xff, 0x04, 0x00, 0x00, 0xF0, 0x00, 0x06, 0x00, 0x00, 0x04, 0x00, 0x00, 0x00 };
                    _ns.Write(sendData, 0, sendData.Length);
                }
                if (_ns.CanRead)
                {
                    byte[] respondData = new byte[4];
                    Utility.ReadBytes(_ns, respondData, 4);
                    if (Utility.CompareBytes(respondData, KYCommand.CommReplyOK))
                    {
                        // counterList is written as-is; the server in this document reads exactly
                        // 1536 bytes for this command, so the list is expected to be that long.
                        _ns.Write(counterList, 0, counterList.Length);
                        byte[] bufResult = new byte[4];
                        Utility.ReadBytes(_ns, bufResult, 4);
                        // The server replies with how many parsed entries have a non-empty Teller;
                        // success means that count equals the caller's userCnt.
                        int iResult = BitConverter.ToInt32(bufResult, 0);
                        if (iResult == userCnt)
                        {
                            bResult = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// 发送命令 5 获取机器标识
        /// </summary>
        /// <param name="machineMac">返回的MAC</param>
        /// <returns>bool</returns>
        public bool SendComm5(out string machineMac)
        {
            if (!_bConnected)
            {
                Connect();
            }
            bool bResult = false;
            machineMac = "";
            try
            {
                //Header
                if (_ns.CanWrite)
                {
                    byte[] sendData = { 0x00, 0x55, 0xaa, 0xff, 0x05, 0x00, 0x00, 0xF0, 0x00, 0x00, 0x00, 0x00, 0x18, 0x00, 0x00, 0x00 };
                    _ns.Write(sendData, 0, sendData.Length);
                }
                if (_ns.CanRead)
                {
                    byte[] respondData = new byte[4];
                    Utility.ReadBytes(_ns, respondData, 4);
                    if (Utility.CompareBytes(respondData, KYCommand.CommReplyOK))
                    {
                        // The identifier arrives in a fixed 24-byte field padded with nulls by the
                        // server; the nulls are stripped before returning.
                        byte[] buf24 = new byte[24];
                        Utility.ReadBytes(_ns, buf24, buf24.Length);
                        machineMac = System.Text.Encoding.ASCII.GetString(buf24).Replace("\0", "").Trim();
                        bResult = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// 发送命令 6 设置银行参数
        /// </summary>
        /// <returns>bool</returns>
        public bool SendComm6(byte[] BankCode)
        {
            if (!_bConnected)
            {
                Connect();
            }
            bool bResult = false;
            try
            {
                //Header
                if (_ns.CanWrite)
                {
                    byte[] sendData = { 0x00, 0x55, 0xaa, 0xff, 0x06, 0x00, 0x00, 0xF0, 0x0c, 0x00, 0x00, 0x00, 0x04, 0x00, 0x00, 0x00 };
                    _ns.Write(sendData, 0, sendData.Length);
                }
                if (_ns.CanRead)
                {
                    byte[] respondData = new byte[4];
                    Utility.ReadBytes(_ns, respondData, 4);
                    if (Utility.CompareBytes(respondData, KYCommand.CommReplyOK))
                    {
                        // The server in this document reads exactly 12 bytes here, so BankCode is
                        // expected to be 12 bytes long.
                        _ns.Write(BankCode, 0, BankCode.Length);
                        byte[] bufResult = new byte[4];
                        Utility.ReadBytes(_ns, bufResult, 4);
                        int iResult = BitConverter.ToInt32(bufResult, 0);
                        // The server answers with the int returned by its own 12-byte
                        // Utility.ReadBytes call; only a value of 12 counts as success.
                        if (iResult == 12)
                        {
                            bResult = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// 发送命令 7 下载文件成功后，通知服务器下面的动作
        /// </summary>
        /// <param name="success">成功或失败</param>
        /// <returns>bool</returns>
        public bool SendComm7(bool success)
        {
            if (!_bConnected)
            {
                Connect();
            }
            bool bResult = false;
            try
            {
                //Header
                if (_ns.CanWrite)
                {
                    byte[] sendData = { 0x00, 0x55, 0xaa, 0xff, 0x07, 0x00, 0x00, 0xF0, 0x04, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                    _ns.Write(sendData, 0, sendData.Length);
                }
                if (_ns.CanRead)
                {
                    byte[] respondData = new byte[4];
                    Utility.ReadBytes(_ns, respondData, 4);
                    if (Utility.CompareBytes(respondData, KYCommand.CommReplyOK))
                    {
                        //确认或是返回
                        if (_ns.CanWrite)
                        {
                            // The flag is sent as a 4-byte int: {1,0,0,0} reads as 1 with
                            // BitConverter on a little-endian machine, and that value makes the
                            // server delete the file it last offered. All zeros leaves the file in
                            // place.
                            if (success)
                            {
                                byte[] suceessData = new byte[] { 0x01, 0, 0, 0 };
                                _ns.Write(suceessData, 0, suceessData.Length);
                            }
                            else
                            {
                                byte[] failData = new byte[4];
                                _ns.Write(failData, 0, failData.Length);
                            }
                        }
                        // True as soon as the OK status arrives, even if CanWrite was false and no
                        // flag was written.
                        bResult = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

    }
}
